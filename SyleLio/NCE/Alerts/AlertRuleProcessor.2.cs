/*
 * Picks the alert rule for a notification by trying rules in ascending Priority order and
 * returning the first one that passes all four checks in commonRules. The constructor fills that
 * array from the instance check methods, so Process depends on it being built first. The type and
 * value checks walk the rule's string lists, where "*" allows anything not excluded and a leading
 * "!" rejects a match. The weekday check tests the local weekday against the rule's flags, and the
 * time check tests the UTC time of day against the rule's start and end times.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using ProtectorNet.CommonActors;

namespace ProtectorNet.NCE.Alerts
{
    /// <summary>
    /// Returns the single matching alert rule with the lowest Priority value, or null if none
    /// matches.
    /// </summary>
    public class AlertRuleProcessor : IAlertRuleProcessor
    {
        /// <summary>
        /// Only the type check writes to this logger, when a rule has a null type list.
        /// </summary>
        private readonly ILogger<AlertRuleProcessor> _log;

        public AlertRuleProcessor(ILogger<AlertRuleProcessor> log)
        {
            _log = log;
            // Enumerable.All stops at the first check that returns false, so this array order is
            // the evaluation order; a notification whose type fails never reaches the time check.
            commonRules = new CommonRuleCheck[] {
                DoNotificationTypeCheck,
                DoNotificationValueCheck,
                DoDayOfWeekCheck,
                DoTimeInRangeCheck
            };
        }

        /// <summary>
        /// OrderBy is stable, so rules with equal Priority are tried in input order: with
        /// priorities 3, 1, 1 the two rules at 1 come first, in the order given. An empty rule list
        /// returns null, and tenantId is not read here.
        /// </summary>
        public virtual IAlertRule Process<T>(Guid tenantId, IEnumerable<IAlertRule> rules, T notification) where T : class, IProcessableNotification
        {
            foreach (var rule in rules.OrderBy(e => e.Priority))
            {
                if (commonRules.All(ruleChecker => ruleChecker(rule, notification)))
                {
                    return rule;
                }
            }
            return null;
        }

        protected bool DoNotificationTypeCheck(IAlertRule rule, IProcessableNotification notification)
        {
            if (notification == null)
            {
                return false;
            }
            // A null list logs a warning and fails. An empty list also fails, because the loop
            // never runs and exclude stays false, but it logs nothing.
            if (rule.NotificationTypes == null)
            {
                _log.LogWarning("Rule " + rule.RuleId + " has no notification types defined");
                return false;
            }
            // The first decisive entry wins, so order matters: ["Login", "!Login"] accepts
            // "login", while ["!Login", "*"] rejects it.
            bool exclude = false;
            foreach (var ruleNotificationType in rule.NotificationTypes)
            {
                // Unlike the notification rule check, "*" and "!" are matched case-sensitively
                // here; the type itself is compared ignoring case.
                if (string.Equals("*", ruleNotificationType))
                {
                    exclude = true;
                }
                else
                {
                    if (ruleNotificationType.StartsWith("!"))
                    {
                        if (string.Equals(ruleNotificationType.Substring(1), notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (string.Equals(ruleNotificationType, notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            // This is reached only when no entry decided; "*" then accepts the type, and otherwise
            // the rule fails.
            if (exclude)
            {
                return true;
            }
            else return false;
        }

        protected bool DoNotificationValueCheck(IAlertRule rule, IProcessableNotification notification)
        {
            if (notification == null)
            {
                return false;
            }
            // A rule with no values matches any notification value.
            if (rule.NotificationValues == null || !rule.NotificationValues.Any())
            {
                return true;
            }
            // Same walk as the type check: "*" is remembered, an exclusion that matches fails at
            // once, and a plain entry that matches passes at once.
            bool exclude = false;
            foreach (var ruleNotificationValue in rule.NotificationValues)
            {
                if (string.Equals("*", ruleNotificationValue))
                {
                    exclude = true;
                }
                else
                {
                    if (ruleNotificationValue.StartsWith("!"))
                    {
                        // A value also matches as a colon-separated prefix, e.g. rule value "disk"
                        // matches "disk:C" but not "diskette".
                        if (notification.NotificationValue.Equals(ruleNotificationValue.Substring(1), StringComparison.CurrentCultureIgnoreCase)
                            ||
                            notification.NotificationValue.StartsWith(ruleNotificationValue.Substring(1) + ":", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                    else
                    {

                        if (notification.NotificationValue.Equals(ruleNotificationValue, StringComparison.CurrentCultureIgnoreCase)
                            ||
                            notification.NotificationValue.StartsWith(ruleNotificationValue + ":", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            // "*" accepts any value that no "!" entry rejected.
            if (exclude)
            {
                return true;
            }
            else return false;
        }

        protected bool DoDayOfWeekCheck(IAlertRule rule, IProcessableNotification notification)
        {
            // When DayOfWeek equals None the rule passes on any day. Otherwise only the flag for
            // the notification's local weekday is tested: a Monday|Friday rule passes a local
            // Friday and fails a local Tuesday.
            if (rule.DayOfWeek == DayOfWeekMultiSelection.None)
            {
                return true;
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Sunday)
            {
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Sunday) == DayOfWeekMultiSelection.Sunday;
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Monday)
            {
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Monday) == DayOfWeekMultiSelection.Monday;
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Tuesday)
            {
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Tuesday) == DayOfWeekMultiSelection.Tuesday;
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Wednesday)
            {
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Wednesday) == DayOfWeekMultiSelection.Wednesday;
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Thursday)
            {
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Thursday) == DayOfWeekMultiSelection.Thursday;
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Friday)
            {
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Friday) == DayOfWeekMultiSelection.Friday;
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Saturday)
            {
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Saturday) == DayOfWeekMultiSelection.Saturday;
            }
            else return false;
        }

        /// <summary>
        /// Uses DateTime.UtcNow instead of an injected time provider. Converting to UTC leaves a
        /// UTC time unchanged.
        /// </summary>
        protected bool DoTimeInRangeCheck(IAlertRule rule, IProcessableNotification notification)
        {
            var tz = TimeZoneInfo.Utc;
            //build UTC times from rule time settings
            var start = rule.StartTime == null ? (DateTime?)null : TimeZoneInfo.ConvertTime(DateTime.UtcNow.Date.Add(rule.StartTime.Value.TimeOfDay), tz);
            var end = rule.EndTime == null ? (DateTime?)null : TimeZoneInfo.ConvertTime(DateTime.UtcNow.Date.Add(rule.EndTime.Value.TimeOfDay), tz);
            // The rule times are compared with the notification's UTC time, while the weekday
            // check uses its local time.
            var utc = notification.OccuredOnUTC;
            // The wrap-past-midnight handling and the exclusive bounds are the same as in the
            // notification rule time check.
            if (end != null && start != null && end.Value.TimeOfDay < start.Value.TimeOfDay)
            {
                // Both bounds are exclusive. With 22:00 to 06:00, both 23:30 and 01:00 pass, but
                // exactly 22:00 or 06:00 fails.
                if (start.Value.TimeOfDay < utc.TimeOfDay || end.Value.TimeOfDay > utc.TimeOfDay)
                {
                    return true;
                }
            }
            else
            {
                // A missing bound leaves that side open: with start 08:00 and no end, any time
                // after 08:00 passes. An equal start and end also lands here, and then no time
                // passes, because no time is both after and before the same point.
                if (start == null || start.Value.TimeOfDay < utc.TimeOfDay)
                {
                    if (end == null || end.Value.TimeOfDay > utc.TimeOfDay)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A check returns true when the rule allows the notification.
        /// </summary>
        protected delegate bool CommonRuleCheck(IAlertRule rule, IProcessableNotification notification);

        /// <summary>
        /// Set once in the constructor and only read after that.
        /// </summary>
        protected readonly CommonRuleCheck[] commonRules;
    }
}
