/*
 * Matches metadata rules against one notification and gathers what the matching rules contribute.
 * Each rule must pass three cheap filters (notification type, UTC weekday and a daily time window)
 * before its expression is evaluated. A matching rule adds its options and its space-separated
 * tags to a result grouped by owner. An exception from one rule is logged and that rule is skipped
 * while the others continue. The time window is anchored to the current date from ITimeProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.NCE
{
    public class MetadataRuleProcessor : INotificationMetadataProcessor
    {
        private readonly ILogger<MetadataRuleProcessor> _log;
        private readonly ITimeProvider _timeProvider;

        public MetadataRuleProcessor(ITimeProvider timeProvider, ILogger<MetadataRuleProcessor> log)
        {
            _timeProvider = timeProvider;
            _log = log;
        }

        /// <inheritdoc />
        public virtual MetadataRuleProcessorResult Process<T>(Guid tenantId,
                                                              IEnumerable<INotificationMetadataRule> rules,
                                                              T notification)
                                                              where T : class, IProcessableNotification
        {
            MetadataRuleProcessorResult result = new MetadataRuleProcessorResult(tenantId);

            // All stops at the first failing check, so a rule's expression is compiled and
            // evaluated only when its type, weekday and time window all match.
            var stack = new[]
            {
                new CommonRuleCheck(DoNotificationTypeCheck),
                new CommonRuleCheck(DoDayOfWeekCheck),
                new CommonRuleCheck(DoTimeInRangeCheck)
            };

            foreach (var rule in rules)
            {
                if (stack.All(ruleChecker => ruleChecker(rule, notification)))
                {
                    // Any exception from Eval or from splitting MetaData is logged with the rule
                    // id and only that rule is skipped; whatever it had already added, such as its
                    // options, stays in the result.
                    try
                    {
                        if (rule.Eval(notification))
                        {
                            result.AddOptions(rule.OwnerId, rule.Options);

                            // MetaData is split on single spaces, so "ptz record" adds two items,
                            // each filed under the rule's owner.
                            var md = rule.MetaData.Split(' ');
                            foreach (var mdr in md)
                                result.AddResult(rule.OwnerId, mdr);
                        }
                    }
                    catch(Exception ex)
                    {
                        _log.LogError(ex, "Error evaluating rule: "+rule.RuleId);
                    }
                }
            }

            return result;
        }

        private delegate bool CommonRuleCheck(INotificationMetadataRule rule, IProcessableNotification notification);

        private bool DoNotificationTypeCheck(INotificationMetadataRule rule, IProcessableNotification notification)
        {
            if (notification == null)
                return false;

            // A null type set never matches and logs a warning; an empty set also never matches,
            // but silently.
            if (rule.NotificationTypes == null)
            {
                _log.LogWarning($"Rule {rule.RuleId} has no notification types defined");
                return false;
            }

            // Ensure the rule can be triggered by this message type
            bool forcedMessageTypeMatch = false;

            // Exclusions return false and exact matches return true at once, while "*" only takes
            // effect after the loop, so {"*", "!motion"} rejects "motion" and accepts "door".
            // Comparisons ignore case under the current culture.
            foreach (var notificationType in rule.NotificationTypes)
            {
                if (string.Equals("*", notificationType))
                    forcedMessageTypeMatch = true;
                else
                {
                    if (notificationType.StartsWith("!"))
                    {
                        if (string.Equals(notificationType.Substring(1), notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                            return false;
                    }
                    else
                    {
                        if (string.Equals(notificationType, notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                            return true;
                    }
                }
            }

            if (forcedMessageTypeMatch)
                return true;

            return false;
        }

        private bool DoDayOfWeekCheck(INotificationMetadataRule rule, IProcessableNotification notification)
        {
            // None means no weekday restriction.
            if (rule.DayOfWeek == DayOfWeekMultiSelection.All)
                return true;

            // Uses the UTC weekday, with Sunday as bit 1 through Saturday as bit 64, so a mask of
            // 65 (Sunday and Saturday) passes any notification whose OccuredOnUTC falls on either
            // day, whatever the local day was.
            if (notification.OccuredOnUTC.DayOfWeek == DayOfWeek.Sunday)
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Sunday) == DayOfWeekMultiSelection.Sunday;

            if (notification.OccuredOnUTC.DayOfWeek == DayOfWeek.Monday)
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Monday) == DayOfWeekMultiSelection.Monday;

            if (notification.OccuredOnUTC.DayOfWeek == DayOfWeek.Tuesday)
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Tuesday) == DayOfWeekMultiSelection.Tuesday;

            if (notification.OccuredOnUTC.DayOfWeek == DayOfWeek.Wednesday)
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Wednesday) == DayOfWeekMultiSelection.Wednesday;

            if (notification.OccuredOnUTC.DayOfWeek == DayOfWeek.Thursday)
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Thursday) == DayOfWeekMultiSelection.Thursday;

            if (notification.OccuredOnUTC.DayOfWeek == DayOfWeek.Friday)
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Friday) == DayOfWeekMultiSelection.Friday;

            if (notification.OccuredOnUTC.DayOfWeek == DayOfWeek.Saturday)
                return (rule.DayOfWeek & DayOfWeekMultiSelection.Saturday) == DayOfWeekMultiSelection.Saturday;

            return false;
        }

        /// <summary>
        /// Only the time of day of StartTime and EndTime is used: each is placed on today's date
        /// from ITimeProvider, converted with TimeZoneInfo.ConvertTime to the server's local zone,
        /// and compared with the time of day of OccuredOnLocal. If the bounds convert to 08:00 and
        /// 17:00, a notification at 12:00 local matches and one at exactly 08:00 or 17:00 does not,
        /// because both bounds are exclusive.
        /// </summary>
        protected bool DoTimeInRangeCheck(INotificationMetadataRule rule, IProcessableNotification notification)
        {
            var timeZone = TimeZoneInfo.Local;
            var messageCreatedOnLocalTime = notification.OccuredOnLocal;

            var ruleStart = rule.StartTime.HasValue ? TimeZoneInfo.ConvertTime(_timeProvider.UtcNow().Date.Add(rule.StartTime.Value.TimeOfDay), timeZone) : (DateTime?)null;
            var ruleEnd = rule.EndTime.HasValue ? TimeZoneInfo.ConvertTime(_timeProvider.UtcNow().Date.Add(rule.EndTime.Value.TimeOfDay), timeZone) : (DateTime?)null;

            // AddDays does not change TimeOfDay, so this tests for an end earlier than the start,
            // a window crossing midnight; then a match needs the message's time of day before the
            // end and the message itself earlier than the start plus one day, or the message's
            // time of day after the start. In the other branch a null bound leaves that side open.
            if (ruleEnd != null && ruleStart != null && ruleEnd.Value.TimeOfDay < ruleStart.Value.AddDays(1).TimeOfDay)
            {
                if (ruleEnd.Value.TimeOfDay > messageCreatedOnLocalTime.TimeOfDay)
                {
                    if (ruleStart.Value.AddDays(1) > messageCreatedOnLocalTime)
                        return true;
                }
                if (ruleStart.Value.TimeOfDay < messageCreatedOnLocalTime.TimeOfDay)
                    return true;
            }
            else if ((ruleStart == null || ruleStart.Value.TimeOfDay < messageCreatedOnLocalTime.TimeOfDay) && (ruleEnd == null || ruleEnd.Value.TimeOfDay > messageCreatedOnLocalTime.TimeOfDay))
                return true;

            return false;
        }
    }
}
