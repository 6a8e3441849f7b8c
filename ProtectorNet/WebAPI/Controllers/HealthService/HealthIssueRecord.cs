/*
 * Plain data holder for one health issue: its type, plus optional time, status, message, value and
 * action flags.
 */
using System;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.WebAPI.Controllers.HealthService;

public class HealthIssueRecord
{
  public HealthIssueType Type { get; set; }
  public DateTime? OccurredOn { get; set; }
  public HealthStatus? Status { get; set; }
  public string? Message { get; set; }
  public string? Value { get; set; }
  public HealthActionFlags? Action { get; set; }
}
