/*
 * Works out which metadata strings apply to a notification. Process runs each rule through three
 * filters in order (notification type, day of week, then time-of-day window) and only then
 * evaluates the rule's expression. Matches are grouped by owner, with ownerless rules collected
 * under "_system". Rule errors are logged and that rule is skipped, so one bad rule does not stop
 * the rest.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.NCE;

public class MetadataRuleProcessorResult
{
    public Guid TenantId { get; }

    public Dictionary<string,IEnumerable<string>>  Results { get; }
   
    public MetadataRuleProcessorResult(Guid tenantId)
    {
        TenantId = tenantId;
        Results = new Dictionary<string, IEnumerable<string>>();
    }

    /// <summary>
    /// Owner ids and metadata are lowercased, so owners "Ops" and "ops" share one list. For
    /// example, an ownerless rule with metadata "Urgent" adds "urgent" under "_system".
    /// </summary>
    public void AddResult(string ownerId,string metadataItem)
    {
        var destinationId = string.IsNullOrEmpty(ownerId) ? "_system" : ownerId.ToLower();  
        if (!Results.Keys.Contains(destinationId))
            Results.Add(destinationId, new List<string>());
        ((List<string>)Results[destinationId]).Add(metadataItem.ToLower());

    }
}
public class MetadataRuleProcessor : INotificationMetadataProcessor
{
    ITimeProvider _timeProvider;
    private readonly ILogger<MetadataRuleProcessor> _log;
    private delegate bool CommonRuleCheck(INotificationMetadataRule rule, IProcessableNotification notification);

    public MetadataRuleProcessor(ITimeProvider timeProvider,
                        ILogger<MetadataRuleProcessor> log)
    {
        _timeProvider = timeProvider;
        _log = log;
    }

    public virtual MetadataRuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationMetadataRule> rules, T notification) where T : class, IProcessableNotification
    {
        var result = new MetadataRuleProcessorResult(tenantId);
        // The checks run in array order and All stops at the first false, so a type mismatch skips
        // the day and time checks.
        CommonRuleCheck[] commonChecks = new CommonRuleCheck[]
        {
            DoNotificationTypeCheck,
            DoDayOfWeekCheck,
            DoTimeInRangeCheck
        };

        foreach (var rule in rules)
        {
            // Checks time and notification type are valid before evaluating the metadata rule
            if (commonChecks.All(ruleChecker => ruleChecker.Invoke(rule, notification)))
            {
                try
                {
                    // Only a true result records metadata. Parse failures and any other
                    // exceptions, including those from AddResult, are caught below.
                    if (rule.Eval(notification) == true)
                        result.AddResult(rule.OwnerId,rule.MetaData);  
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error evaluating rule: " + rule.RuleId);
                }
            }
        }

        return result;

    }
    /// <summary>
    /// The first entry that names the notification type decides, compared case-insensitively:
    /// "!type" rejects and "type" accepts. "*" applies only when no entry names the type. No match,
    /// including an empty set, rejects.
    /// </summary>
    private bool DoNotificationTypeCheck(INotificationMetadataRule rule, IProcessableNotification notification)
    {
        if (notification == null)
            return false;

     
        // Not meaningful, but show a warning anyway
        if ( rule.NotificationTypes == null)
        {
            _log.LogWarning("Rule " + rule.RuleId + " has no notification types defined");
            return false;
        }

        // For types {"*", "!alarm"}, an "Alarm" notification is rejected by the exclusion, while
        // "door" reaches the end of the loop and passes through the wildcard.
        bool serverWildCard = false;
        foreach (var nt in rule.NotificationTypes)
        {
            if (string.Equals("*", nt))
            {
                serverWildCard = true;
                continue;    // we need to wait for others on the check in case someone is trying to remove it explicitly          
            }

            if (nt.StartsWith("!"))
            {
                if (string.Equals(nt.Substring(1), notification.NotificationType,StringComparison.CurrentCultureIgnoreCase))
                    return false;
            }
            else
            {
                if (string.Equals(nt, notification.NotificationType, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

        }

        //We only get here if no rule had an explicit match
        if (serverWildCard)
            return true;

        return false;
    }

    private bool DoDayOfWeekCheck(INotificationMetadataRule rule, IProcessableNotification notification)
    {
        // No day flags set means the rule applies on every day.
        if (rule.DayOfWeek == 0)
            return true;

        // The day comes from the notification's UTC occurrence time, not from local time.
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

    protected bool DoTimeInRangeCheck(INotificationMetadataRule rule, IProcessableNotification notification)
    {
       
        // Unlike the day check, the window is tested against the provider's current time converted
        // to local, not against when the notification occurred. Start and end keep only the rule's
        // time of day, placed on the current UTC date.
        DateTime nowInLocalTime = TimeZoneInfo.ConvertTime(_timeProvider.UtcNow(), TimeZoneInfo.Local);
        // Note this may contain a date part
        DateTime? start = rule.StartTime.HasValue ? TimeZoneInfo.ConvertTime((_timeProvider.UtcNow().Date).Add(rule.StartTime.Value.TimeOfDay), TimeZoneInfo.Local) : null;

        // We only want to check the time part here, so clear the date part
        DateTime? end = rule.EndTime.HasValue ? TimeZoneInfo.ConvertTime((_timeProvider.UtcNow().Date).Add(rule.EndTime.Value.TimeOfDay), TimeZoneInfo.Local) : null;
        
        // Adding a day does not change TimeOfDay, so this tests whether the end time of day is
        // earlier than the start, which means the window crosses midnight.
        if (end.HasValue && start.HasValue && end.Value.TimeOfDay < start.Value.AddDays(1).TimeOfDay )
        {
            // The times span from end of day to start of day.
            // i.e 21:00 to 06:00 
            if (end.Value.TimeOfDay > nowInLocalTime.TimeOfDay)
            {
                // i.e yesterday at 23:00 up till today 06:00
                if (start.Value.AddDays(1) > nowInLocalTime)
                    return true;
            }
            else // i.e today  21:00 till tomrrow 06:00
            {
                // For a 21:00–06:00 window: at 03:00 the end is later than now and the start moved
                // a day ahead falls after now, so the check passes. At 22:00 this branch passes.
                // At 12:00 neither branch passes.
                if (start.Value.TimeOfDay < nowInLocalTime.TimeOfDay)
                    return true;
            }
        }
        else
        {
            // The times do not spane midnight. i.e 14:00 -> 18:00
            if (start.HasValue == false || start.Value.TimeOfDay < nowInLocalTime.TimeOfDay)
            {
                // A missing start or end leaves that side open. The comparisons are strict, so the
                // check fails at exactly the start or end time.
                if (end.HasValue==false || end.Value.TimeOfDay > nowInLocalTime.TimeOfDay)
                    return true;
            }
        }
        
        return false;

    }
}
