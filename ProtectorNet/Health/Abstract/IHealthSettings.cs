using System;

namespace ProtectorNet.Health.Abstract;

public interface IHealthSettings
{
    /// <summary>
    /// The issue type doubles as the key, so a tenant has at most one settings entry per type.
    /// </summary>
    HealthIssueType Id { get; set; }

    /// <summary>
    /// Null leaves the check frequency to the implementation.
    /// </summary>
    bool Enabled { get; set; }

    /// <summary>
    /// How often is the event checked.
    /// </summary>
    public TimeSpan? Interval { get; set; }

    /// <summary>
    /// What should occur when the event has a warning condition.
    /// </summary>
    HealthActionFlags WarningActions { get; set; }

    /// <summary>
    /// Since the last time a warning report (email, icon, web push?) was sent out.
    /// </summary>
    DateTime? LastWarningNotify { get; set; }

    /// <summary>
    /// How frequently should warning notifactions be sent out.
    /// </summary>
    int WarningFrequency { get; set; }

    /// <summary>
    /// The value that triggers a warning condition.
    /// </summary>
    int WarningValue { get; set; }

    /// <summary>
    /// What should occur when the event has a critical condition.
    /// </summary>
    HealthActionFlags CriticalActions { get; set; }    

    /// <summary>
    /// Since the last time a critical report (email, icon, web push?) was sent out.
    /// </summary>
    DateTime? LastCritcalNotify { get; set; }

    /// <summary>
    /// How frequently should critical notifactions be sent out.
    /// </summary>
    int CriticalFrequency { get; set; }

    /// <summary>
    /// The value that triggers a critical condition.
    /// </summary>
    int CriticalValue { get; set; }

    /// <summary>
    /// A JSON blob with health implementation-specific settings.
    /// </summary>
    string Settings { get; set; } 
}
