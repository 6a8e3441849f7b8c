/*
 * Picks the alert rule that applies to a notification. Rules are tried in ascending Priority
 * order, and the first one that passes every check in commonRules is returned; if none passes, the
 * result is null. The checks compare the notification's type and value with the rule's lists,
 * where "*" allows anything and a leading "!" excludes a value. They also compare the local
 * weekday with the rule's day flags and the UTC time of day with the rule's start and end times.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.NCE.Alerts
{
    public class AlertRuleProcessor : IAlertRuleProcessor
    {

        /// <summary>
        /// Shared signature of the common checks; a check returns true when the rule allows the
        /// notification.
        /// </summary>
        protected delegate bool CommonRuleCheck(IAlertRule rule, IProcessableNotification notification);

        /// <summary>
        /// The array order is the evaluation order: Enumerable.All stops at the first check that
        /// returns false.
        /// </summary>
        protected readonly CommonRuleCheck[] commonRules;
        private readonly ILogger<AlertRuleProcessor> _log;

        public AlertRuleProcessor(ILogger<AlertRuleProcessor> log) {
            _log = log;

            commonRules = new CommonRuleCheck[]{
                DoNotificationTypeCheck,
                DoNotificationValueCheck,            
                DoDayOfWeekCheck,
                DoTimeInRangeCheck
            };
        }

        public virtual IAlertRule? Process<T>(Guid tenantId, IEnumerable<IAlertRule> rules, T notification) where T : class, IProcessableNotification
        {
            // Lower Priority values win: if rules at 1 and 5 both pass, the rule at 1 is
            // returned. Equal priorities keep their input order because OrderBy is stable.
            foreach (var rule in rules.OrderBy(e => e.Priority))
            {
                if (commonRules.All(ruleChecker => ruleChecker(rule, notification)))
                {
                    return rule;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the list in order and stops at the first decisive entry: an exclusion equal to the
        /// type fails, and a plain entry equal to the type passes. "*" counts only if nothing
        /// decided earlier. ["*", "!Login"] rejects "login", while ["Login", "!Login"] accepts it.
        /// A null list logs a warning and fails, and an empty list also fails.
        /// </summary>
        protected bool DoNotificationTypeCheck(IAlertRule rule, IProcessableNotification notification)
        {
            if (notification == null)
                return false;

            if (rule.NotificationTypes == null)
            {
                _log.LogWarning($"Rule {rule.RuleId} has no notification types defined");
                return false;
            }

            var isAllOption = false;
            foreach (var item in rule.NotificationTypes)
            {
                if (string.Equals("*", item)) {
                    isAllOption = true;
                    continue;
                }

                if (item.StartsWith("!"))
                {
                    if (string.Equals(item.Substring(1), notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return false;
                    }
                    continue;
                }

                if (string.Equals(item, notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            if (isAllOption)
                return true;

            return false;
        }

        /// <summary>
        /// Same walk as the type check, except that an entry also matches values starting with the
        /// entry plus a colon: "Door" matches "door:12" but not "Doorway". A null or empty list
        /// passes.
        /// </summary>
        protected bool DoNotificationValueCheck(IAlertRule rule, IProcessableNotification notification)
        {
            if (notification == null)
                return false;
            
            if (rule.NotificationValues == null || !rule.NotificationValues.Any())
            {
                return true;
            }

            var isAllOption = false;
            foreach (var item in rule.NotificationValues)
            {
                if (string.Equals("*", item))
                {
                    isAllOption = true;
                    continue;
                }

                if (item.StartsWith("!"))
                {
                    if (notification.NotificationValue.Equals(item.Substring(1), StringComparison.CurrentCultureIgnoreCase) ||
                        notification.NotificationValue.StartsWith(item.Substring(1) + ":", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return false;
                    }
                    continue;
                }

                if (notification.NotificationValue.Equals(item, StringComparison.CurrentCultureIgnoreCase) ||
                    notification.NotificationValue.StartsWith(item + ":", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            if (isAllOption == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The notification's local weekday must have its flag set: a Monday|Friday rule passes a
        /// notification from a local Friday.
        /// </summary>
        protected bool DoDayOfWeekCheck(IAlertRule rule, IProcessableNotification notification)
        {
            if (rule.DayOfWeek == DayOfWeekMultiSelection.All)
            {
                return true;
            }

            if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Sunday)
            {
                return ((rule.DayOfWeek & DayOfWeekMultiSelection.Sunday) == DayOfWeekMultiSelection.Sunday);
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Monday)
            {
                return ((rule.DayOfWeek & DayOfWeekMultiSelection.Monday) == DayOfWeekMultiSelection.Monday);
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Tuesday)
            {
                return ((rule.DayOfWeek & DayOfWeekMultiSelection.Tuesday) == DayOfWeekMultiSelection.Tuesday);
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Wednesday)
            {
                return ((rule.DayOfWeek & DayOfWeekMultiSelection.Wednesday) == DayOfWeekMultiSelection.Wednesday);
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Thursday)
            {
                return ((rule.DayOfWeek & DayOfWeekMultiSelection.Thursday) == DayOfWeekMultiSelection.Thursday);
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Friday)
            {
                return ((rule.DayOfWeek & DayOfWeekMultiSelection.Friday) == DayOfWeekMultiSelection.Friday);
            }
            else if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Saturday)
            {
                return ((rule.DayOfWeek & DayOfWeekMultiSelection.Saturday) == DayOfWeekMultiSelection.Saturday);
            }

            return false;
        }

        /// <summary>
        /// Only the time-of-day part of each rule value is used, placed on today's UTC date.
        /// </summary>
        protected bool DoTimeInRangeCheck(IAlertRule rule, IProcessableNotification notification)
        {
            var tz = TimeZoneInfo.Utc;

            DateTime? startTime = rule.StartTime.HasValue ? TimeZoneInfo.ConvertTime(DateTime.UtcNow.Date.Add(rule.StartTime.Value.TimeOfDay), tz) : null;
            DateTime? endTime = rule.EndTime.HasValue ? TimeZoneInfo.ConvertTime(DateTime.UtcNow.Date.Add(rule.EndTime.Value.TimeOfDay), tz) : null;
            
            // An end earlier than the start crosses midnight, so a time of day passes when it is
            // after the start or before the end: with 22:00 to 06:00, 23:30 and 01:00 UTC pass.
            if (endTime != null && startTime != null && endTime.Value.TimeOfDay < startTime.Value.TimeOfDay)
            {
                if (endTime.Value.TimeOfDay > notification.OccuredOnUTC.TimeOfDay || startTime.Value.TimeOfDay < notification.OccuredOnUTC.TimeOfDay)
                    return true;
            }
            else if (startTime == null || startTime.Value.TimeOfDay < notification.OccuredOnUTC.TimeOfDay)
            {
                if (endTime == null || endTime.Value.TimeOfDay > notification.OccuredOnUTC.TimeOfDay)
                {
                    return true;
                }
            }


            return false;
        }
    }
}
