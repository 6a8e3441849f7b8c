/*
 * Abstract base for alert rules that carries the settable rule fields and leaves only the
 * Requirements sequence for subclasses to supply.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE.Alerts
{
    public abstract class BaseAlertRule : IAlertRule
    {
        public BaseAlertRule()
        {
        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes to that list show through
        /// NotificationTypes; the parameterless constructor leaves both null.
        /// </summary>
        public BaseAlertRule(string ruleId, List<string> notificationTypes)
        {
            RuleId = ruleId;
            NotificationTypes = notificationTypes;
        }

        public abstract IEnumerable<IAlertRuleRequirement> Requirements { get; }

        public string RuleId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public ProtectorNet.CommonActors.DayOfWeekMultiSelection DayOfWeek { get; set; }
        public int Priority { get; set; }
        public List<string> NotificationTypes { get; set; }
        public List<string> NotificationValues { get; set; }
        public string Message { get; set; }
        public TimeSpan? ExpiryTime { get; set; }
        public bool EmailRecipients { get; set; }
        public int AlertPriority { get; set; }
    }
}
