/*
 * Read-only description of an alert rule: an optional time window and days of week, lists of
 * notification types and values, a message, optional expiry, priorities and attached requirements.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE.Alerts
{
    public interface IAlertRule
    {
        string RuleId { get;  }
        DateTime? StartTime { get;  }
        DateTime? EndTime { get;  }
		CommonActors.DayOfWeekMultiSelection DayOfWeek { get;  }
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
