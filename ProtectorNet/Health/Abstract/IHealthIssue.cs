using System;
using System.Globalization;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.Health.Abstract;

/// <summary>
/// One monitored condition for one tenant, keyed by tenant and type.
/// </summary>
public interface IHealthIssue
{           
    Guid TenantId { get; }

    HealthIssueType Type { get; }

    HealthIssueSource Source { get; }

    /// <summary>
    /// Null until the status has changed at least once.
    /// </summary>
    DateTime? LastChange { get; }

    /// <summary>
    /// The current health status of the health condition.
    /// </summary>
    HealthStatus? Status { get; }

    /// <summary>
    /// The current value of the health condition.
    /// </summary>
    string Value { get; }

    /// <summary>
    /// The local datetime when the health condition was last checked.
    /// </summary>
    DateTime? LastCheck { get; }

    /// <summary>
    /// Asynchronously start the health condition monitoring. If it hasn't been started.
    /// </summary>
    Task StartAsync();

    /// <summary>
    /// Asynchronously stop the health condition monitoring. 
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// Asynchronously refreshes the value and condition. This might take a while, depening
    /// on the connection to the tenant.
    /// </summary>
    Task RefreshAsync();

    /// <summary>
    /// Get the localized message for the currently known value. 
    /// </summary>
    string GetLocalizedMessage(CultureInfo cultureInfo = null, IAdminSession session = null);

    /// <summary>
    /// Gets the localized message for a given value.
    /// </summary>
    string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null);

    /// <summary>
    /// Event notification when the health condition changes.
    /// </summary>
    event EventHandler<HealthIssueChangedEventArgs> Changed;
}
