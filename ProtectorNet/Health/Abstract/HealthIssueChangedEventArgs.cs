/*
 * Carries a health issue change to Changed handlers: issue type, nullable old status, new status
 * and value.
 */
using System;

namespace ProtectorNet.Health.Abstract;

public class HealthIssueChangedEventArgs : EventArgs
{
    public HealthIssueType Type { get; set; }
    public HealthStatus? OldStatus { get; set; }
    public HealthStatus NewStatus { get; set; }
    public string Value { get; set; }
}
