/*
 * Runs a set of notification rules against one notification and gathers the outcomes in a
 * RuleProcessorResult keyed by sink and owner. Rules are grouped by a sink key, and each group is
 * walked in ascending WeightedPriority. A rule must pass the type, day-of-week and time-window
 * checks before its own Eval runs, and a true Eval records an allow or deny result. An owner who
 * already has a result for the key gets no further rules evaluated there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Microsoft.Extensions.Logging;

using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.NCE
{
    public class RuleProcessor : INotificationRuleProcessor
    {
        private readonly ILogger<RuleProcessor> _log;
        protected readonly ITimeProvider _timeProvider;
        public RuleProcessor(ITimeProvider timeProvider, ILogger<RuleProcessor> log)
        {
            _log = log;
            _timeProvider = timeProvider;
        }
        public virtual RuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationRule> rules, T notification) where T : class,IProcessableNotification
        {
            var result = new RuleProcessorResult(tenantId);
            // The group key is the lowercased sink id plus "/" and the context when one is set,
            // e.g. sink "Email" with context "ops" gives "email/ops"; the context keeps its case
            // here.
            var groups = rules.GroupBy(a => a.DestinationSinkId.ToLower(CultureInfo.CurrentCulture) + (string.IsNullOrEmpty(a.Context) ? "" : "/" + a.Context));
            // All() stops at the first false check, so these run in this order and the later
            // checks are skipped once one fails.
            var commonRules = new CommonRuleCheck[] {
                DoNotificationTypeCheck,
                DoDayOfWeekCheck,
                DoTimeInRangeCheck
            };
            foreach (IGrouping<string, INotificationRule> rg in groups)
            {
                // Lower WeightedPriority is evaluated first, so together with the owner skip
                // below, the first matching rule for an owner decides its result.
                foreach (var rule in rg.OrderBy(a => a.WeightedPriority))
                {
                    var key = rule.DestinationSinkId.ToLower(CultureInfo.CurrentCulture) + (string.IsNullOrEmpty(rule.Context) ? "" : "/" + rule.Context);
                    // Rules without an owner id are never skipped here; each one that matches
                    // reaches AddResult, which keeps the lowest priority.
                    if (!string.IsNullOrEmpty(rule.OwnerId) && result.HasResultForOwner(rule.OwnerId, key))
                    {
                        continue;
                    }
                    if (commonRules.All(ruleChecker => ruleChecker(rule, notification)))
                    {
                        try
                        {
                            // Only Eval is inside the try; an exception from one of the common
                            // checks leaves Process.
                            if (rule.Eval(notification))
                            {
                                // Deny is the inverse of Accept, and a rule whose Eval is false
                                // records nothing.
                                result.AddResult(key, rule.OwnerId, !rule.Accept, rule.WeightedPriority, rule.SetRequiresAck, rule.RetensionPeriod);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.LogError(ex, "Error evaluating rule: " + rule.RuleId);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scans the rule's types in order: an exact match returns true, a "!type" match returns
        /// false, and "*" only marks a fallback of true used when nothing decisive is found. The
        /// first decisive entry wins, e.g. for type "alarm", ["*", "!alarm"] gives false but
        /// ["alarm", "!alarm"] gives true. A null notification, a null type list, or no match
        /// without "*" gives false.
        /// </summary>
        protected bool DoNotificationTypeCheck(INotificationRule rule, IProcessableNotification notification)
        {
            if (notification == null)
            {
                return false;
            }
            if (rule.NotificationTypes == null)
            {
                _log.LogWarning("Rule " + rule.RuleId + " has no notification types defined");
                return false;
            }
            bool exclude = false;
            foreach (var ruleNotificationType in rule.NotificationTypes)
            {
                if (string.Equals("*", ruleNotificationType, StringComparison.CurrentCultureIgnoreCase))
                {
                    exclude = true;
                }
                else
                {
                    if (ruleNotificationType.StartsWith("!", StringComparison.CurrentCultureIgnoreCase))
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
            if (exclude)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Passes when the rule allows every day, otherwise tests the flag for the notification's
        /// local day, e.g. a Monday and Friday rule passes a Friday notification; the time check
        /// below uses the UTC time instead.
        /// </summary>
        protected bool DoDayOfWeekCheck(INotificationRule rule, IProcessableNotification notification)
        {
            if (rule.DayOfWeek == DayOfWeekMultiSelection.All)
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

        protected bool DoTimeInRangeCheck(INotificationRule rule, IProcessableNotification notification)
        {
            var tz = TimeZoneInfo.Utc;
            //build UTC times from rule time settings
            var start = rule.StartTime == null ? (DateTime?)null : _timeProvider.UtcNow().Date.Add(rule.StartTime.Value.TimeOfDay);
            var end = rule.EndTime == null ? (DateTime?)null : _timeProvider.UtcNow().Date.Add(rule.EndTime.Value.TimeOfDay);
            // Only time of day is compared, so the date taken from UtcNow has no effect, and the
            // comparisons are strict: with 09:00 to 17:00 an occurrence at 12:30 passes but one at
            // exactly 17:00 fails. A missing start or end leaves that side open.
            var utc = notification.OccuredOnUTC;
            // When end is earlier than start the window wraps past midnight, e.g. 22:00 to 06:00.
            // Here the occurrence's time of day must be after start or before end.
            if (end != null && start != null && end.Value.TimeOfDay < start.Value.TimeOfDay)
            {
                // For 22:00 to 06:00, occurrences at 23:15 and 05:00 pass while 12:00 fails.
                if (end.Value.TimeOfDay > utc.TimeOfDay || start.Value.TimeOfDay < utc.TimeOfDay)
                {
                    return true;
                }
            }
            else
            {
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
        /// Common signature of the three checks so they can be listed together and run in turn.
        /// </summary>
        protected delegate bool CommonRuleCheck(INotificationRule rule,IProcessableNotification notification);
    }
}
