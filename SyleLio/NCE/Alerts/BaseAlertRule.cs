/*
 * Base alert rule whose settable properties are the fields AlertRuleProcessor checks, with
 * Requirements left to derived classes.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace ProtectorNet.NCE.Alerts
{
    public abstract class BaseAlertRule : IAlertRule
    {
        public abstract IEnumerable<IAlertRuleRequirement> Requirements { get; }

        public string RuleId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DayOfWeekMultiSelection DayOfWeek { get; set; }
        public int Priority { get; set; }
        public List<string> NotificationTypes { get; set; }
        public List<string> NotificationValues { get; set; }
        public string Message { get; set; }
        public TimeSpan? ExpiryTime { get; set; }
        public bool EmailRecipients { get; set; }
        public int AlertPriority { get; set; }

        public BaseAlertRule()
        {
        }

        /// <summary>
        /// Properties other than RuleId and NotificationTypes keep their defaults: null
        /// NotificationValues and null times, which the value and time checks treat as
        /// unrestricted.
        /// </summary>
        public BaseAlertRule(string ruleId, List<string> notificationTypes)
        {
            RuleId = ruleId;
            NotificationTypes = notificationTypes;
        }
    }
}
