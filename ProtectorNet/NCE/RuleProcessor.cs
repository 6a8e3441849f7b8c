/*
 * Decides, for one tenant and one notification, which sink and context pairs apply to which
 * owners, and whether each is allowed or denied. Process groups the rules by sink and context,
 * walks each group in priority order, and runs three cheap checks (type, weekday, time window) on
 * each rule before calling its own Eval. Matches are folded into a RuleProcessorResult, which is
 * also queried during the loop to skip owners already decided for that key.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.NCE;
public class RuleProcessor : INotificationRuleProcessor
{
    private readonly ILogger<RuleProcessor> _log;
    protected readonly ITimeProvider _timeProvider;

    public RuleProcessor(ITimeProvider timeProvider, ILogger<RuleProcessor> log)
    {
        _log = log;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// A rule whose Eval throws is logged and skipped, so one faulty rule never stops the others;
    /// with no matches the result is simply empty.
    /// </summary>
    public virtual RuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationRule> rules, T notification) where T : class, IProcessableNotification
    {
        RuleProcessorResult result = new RuleProcessorResult(tenantId);

        // Key is the lower-cased sink id plus /context when a context is set: sink Email with
        // context Ops gives email/Ops, and without one gives email. The two are processed as
        // separate groups.
        IEnumerable<IGrouping<string, INotificationRule>> rulesByResult = rules.GroupBy(a =>
            a.DestinationSinkId.ToLower() + (!string.IsNullOrEmpty(a.Context) ? "/" + a.Context : ""));

        CommonRuleCheck[] atomicChecks = new CommonRuleCheck[]
        {
            DoNotificationTypeCheck,
            DoDayOfWeekCheck,
            DoTimeInRangeCheck
        };

        foreach (IGrouping<string, INotificationRule> resultRules in rulesByResult)
        {
            // Ascending order, so a lower WeightedPriority is evaluated first and can claim an
            // owner before higher-numbered rules for the same key.
            IOrderedEnumerable<INotificationRule> applicableRules = resultRules.OrderBy(a => a.WeightedPriority);

            foreach (INotificationRule rule in applicableRules)
            {
                string sinkIdCleaned = rule.DestinationSinkId.ToLower() + (!string.IsNullOrEmpty(rule.Context) ? "/" + rule.Context : "");

                // It's possible that a rule applies to a specific owner
                // and we're using the default owner id to signal the rule is not owner specific

                // This check just makes sure if no conversation was found 
                // or evaluation was taken care of then there's no need to check again
                if (!string.IsNullOrEmpty(rule.OwnerId) && result.HasResultForOwner(rule.OwnerId, sinkIdCleaned))
                    continue;

                // We evaluate a collection of atomic check methods that need to return true in order to evaluate the custom rule criteria to:
                // 1: Check the notification type to essentially "group" or "filter" what a rule should apply to.
                // 1: Check the day of the week. (as an early outer to prevent further notification processing except for the bit mask check)
                // 2: Check the time of day range in UTC (if applicable)
                if (!atomicChecks.All(ruleChecker => ruleChecker.Invoke(rule, notification)))
                    continue;

                // Next evaluate the rule fully
                try
                {
                    // Accept is inverted into the deny flag; rules without an owner bypass the
                    // owner skip above and are stored by AddResult under _system.
                    if (rule.Eval(notification))
                        result.AddResult(sinkIdCleaned, rule.OwnerId, !rule.Accept, rule.WeightedPriority, rule.SetRequiresAck, rule.RetensionPeriod);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error evaluating rule: " + rule.RuleId);
                    continue;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Walks NotificationTypes in order, ignoring case: the first exact match returns true, the
    /// first matching !exclusion returns false, and * decides only if neither occurs. For [*,
    /// !DoorOpen], DoorOpen fails and DoorForced passes; for [Alarm, !Alarm], Alarm passes because
    /// the match comes first. A null notification or a null list fails.
    /// </summary>
    protected bool DoNotificationTypeCheck(INotificationRule rule, IProcessableNotification notification)
    {
        if (notification == null) return false;

        if (rule.NotificationTypes == null)
        {
            _log.LogWarning("Rule " + rule.RuleId + " has no notification types defined");
            return false;
        }

        bool hasWildcard = false;
        foreach (string nt in rule.NotificationTypes)
        {
            if (string.Equals("*", nt, StringComparison.CurrentCultureIgnoreCase))
            {
                hasWildcard = true;
                continue;
            }

            if (nt.StartsWith("!", StringComparison.CurrentCultureIgnoreCase))
            {
                // Exclusion
                if (string.Equals(nt.Substring(1), notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                    return false;
            }
            else
            {
                // Matching NT
                if (string.Equals(nt, notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
        }

        return hasWildcard;
    }

    /// <summary>
    /// None disables the filter; otherwise the bit for the local weekday must be set, from Sunday
    /// 0x01 up to Saturday 0x40. A Monday-and-Friday mask is 0x02 | 0x20 = 0x22, which passes
    /// Friday and fails Tuesday.
    /// </summary>
    protected bool DoDayOfWeekCheck(INotificationRule rule, IProcessableNotification notification)
    {
        if (rule.DayOfWeek == DayOfWeekMultiSelection.None) return true;

        // Day of the week selection using a bit mask, Sunday being the lowest bit

        if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Sunday) return ((int)rule.DayOfWeek & 0x01) == 0x01;
        if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Monday) return ((int)rule.DayOfWeek & 0x02) == 0x02;
        if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Tuesday) return ((int)rule.DayOfWeek & 0x04) == 0x04;
        if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Wednesday) return ((int)rule.DayOfWeek & 0x08) == 0x08;
        if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Thursday) return ((int)rule.DayOfWeek & 0x10) == 0x10;
        if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Friday) return ((int)rule.DayOfWeek & 0x20) == 0x20;
        if (notification.OccuredOnLocal.DayOfWeek == DayOfWeek.Saturday) return ((int)rule.DayOfWeek & 0x40) == 0x40;

        return false;
    }

    /// <summary>
    /// Only times of day are compared, against the notification's UTC time, and both bounds are
    /// exclusive: for 08:00 to 17:00, 12:00 passes and exactly 08:00 fails. An end before the start
    /// wraps past midnight, so 20:00 to 08:00 accepts 22:00 and 03:00 but rejects 12:00.
    /// </summary>
    protected bool DoTimeInRangeCheck(INotificationRule rule, IProcessableNotification notification)
    {
        // If we don't have times defined then just accept this filter
        DateTime utcTime = notification.OccuredOnUTC;

        // A missing bound stays null, and < against a null TimeOfDay is false, so a rule with one
        // bound or none takes the ordinary branch, where the null side is open.
        DateTime? startTime = rule.StartTime == null ? null : (_timeProvider.UtcNow().Date.Add(rule.StartTime.Value.TimeOfDay)) as DateTime?;
        DateTime? endTime = rule.EndTime == null ? null : (_timeProvider.UtcNow().Date.Add(rule.EndTime.Value.TimeOfDay)) as DateTime?;

        // If the end time is less than start time then we'll evaluate it as an "overnight" range.
        // The range then covers the evening after the start time and the morning before the end time, this way an overnight selection from like 
        // 20:00:00 UTC to 08:00:00 UTC would be a valid range
        if (endTime?.TimeOfDay < startTime?.TimeOfDay)
        {
            // Only the time of day is compared, so both parts of the overnight range are matched
            if (startTime!.Value.TimeOfDay < utcTime.TimeOfDay || endTime!.Value.TimeOfDay > utcTime.TimeOfDay)
                return true;
        }

        // If the start time is blank or the start time doesn't exceed the time or date (just time of day)
        // and the end time is blank or the end time exceeds the time or date (just the time of day), the range is valid
        else if ((startTime == null || startTime.Value.TimeOfDay < utcTime.TimeOfDay) && // TimeOfDay, will totally disregard the current date, if it's 8am on like 01-09-1995 it'll be 8am on today.
            (endTime == null || endTime.Value.TimeOfDay > utcTime.TimeOfDay))
            return true;

        return false;
    }

    /// <summary>
    /// Shared signature of the three checks, which Process runs together with All; All stops at the
    /// first check that returns false.
    /// </summary>
    protected delegate bool CommonRuleCheck(INotificationRule rule, IProcessableNotification notification);
}
