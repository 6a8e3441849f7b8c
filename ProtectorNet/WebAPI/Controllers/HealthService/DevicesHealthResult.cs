/*
 * Collects device health summaries into a paged response while tallying healthy, warning and
 * critical counts; AddOffline builds a Warning summary for an unreachable device and feeds it
 * through AddSummary, so the tallies and the list stay consistent.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.WebAPI.Controllers.HealthService;

public class DevicesHealthResult : GenericPagedResponse<EntityHealthSummary>
{
  public int Healthy { get; set; }
  public int Warning { get; set; }
  public int Critical { get; set; }

  /// <summary>
  /// Healthy summaries are only counted and return before the add; Warning and Critical ones are
  /// counted and listed, and any other status is listed without being counted.
  /// </summary>
  public void AddSummary(EntityHealthSummary summary, string name)
  {
    summary.Name = name;
    switch (summary.Health)
    {
      case ProtectorNet.Health.Abstract.HealthStatus.Healthy:
        Healthy++;
        return;

      case ProtectorNet.Health.Abstract.HealthStatus.Warning:
        Warning++;
        break;

      case ProtectorNet.Health.Abstract.HealthStatus.Critical:
        Critical++;
        break;
    }

    base.Results.Add(summary);
  }

  public void AddOffline(StatusEntityCategory category, int entityId, string statusId, string name)
  {
    // Uses the localized resource keyed by Type_ plus the category for the offline message, else
    // the enum name.
    var typeName = Lang.PropName.ResourceManager.GetString("Type_" + category);
    if (string.IsNullOrEmpty(typeName))
      typeName = category.ToString();
    var summary = new EntityHealthSummary
    {
      Category = category,
      EntityId = entityId,
      StatusId = statusId,
      FirstReported = DateTime.UtcNow,
      Health = ProtectorNet.Health.Abstract.HealthStatus.Warning,
      Issues = new List<EntityHealthIssue>
      {
        new() {
          Prop = "Connection",
          Value = "Offline",
          Status = ProtectorNet.Health.Abstract.HealthStatus.Warning,
          Message = string.Format(Lang.Health.IssueOffline, typeName)
        }
      }
    };

    AddSummary(summary, name);
  }
}
