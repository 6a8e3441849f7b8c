/*
 * Read-only contract with the same members as BaseAlertRule: matching lists, day and time window,
 * priorities, message, expiry and requirements.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE.Alerts
{
    public interface IAlertRuleOld
    {
        string RuleId { get; }
        DateTime? StartTime { get; }
        DateTime? EndTime { get; }
        DayOfWeekMultiSelection DayOfWeek { get; }
        int Priority { get; }
        List<string> NotificationTypes { get; }
        List<string> NotificationValues { get; }
        string Message { get; }
        TimeSpan? ExpiryTime { get; }
        bool EmailRecipients { get; }
        int AlertPriority { get; }
        IEnumerable<IAlertRuleRequirement> Requirements { get; }
    }
}
