using System;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Abstract;

/// <summary>
/// A HealthAction represents an action that can be taken when a health condition is triggered.
/// </summary>
public interface IHealthAction
{
    /// <summary>
    /// Returns whether the action succeeded; newStatus and value describe the state that triggered
    /// it.
    /// </summary>
    Task<bool> Execute(IHealthIssue healthIssue, IHealthSettings settings, HealthStatus newStatus, string value);

    HealthActionFlags Type { get; }

    /// <summary>
    /// Whether running this action counts as sending a notification.
    /// </summary>
    bool Notify { get; }
}
