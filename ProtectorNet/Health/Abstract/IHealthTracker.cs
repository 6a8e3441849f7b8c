using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Abstract;

/// <summary>
/// Tracks the IHealthIssues for all tenants.
/// </summary>
public interface IHealthTracker
{
    /// <summary>
    /// Returns false when the tenant has no issue of this type.
    /// </summary>
    bool TryGetIssue(Guid tenantId, HealthIssueType type, out IHealthIssue issue);

    IEnumerable<IHealthIssue> GetIssues(Guid tenantId);

    /// <summary>
    /// Starts monitoring for every tracked issue.
    /// </summary>
    Task Start();
}
