/*
 * Defines rules that decide whether a notification matches a Dynamic LINQ predicate, plus the
 * exceptions raised by the rule stores and evaluators. Both rule classes keep the predicate as
 * text, compile it on the first Eval call and cache the delegate in an untyped field for later
 * calls. An empty or "*" expression matches everything without compiling. Routing rules also carry
 * sink, priority and acknowledgement data, while metadata rules carry one metadata string. Type,
 * day and time filtering is left to the processors that call Eval.
 */
using System.Linq.Dynamic.Core;

using ProtectorNet.CommonActors;


namespace ProtectorNet.NCE;

/// <summary>
/// Raised by the rule managers when a tenant already holds a rule with the same RuleId; the
/// existing rule stays in place.
/// </summary>
public class DuplicateRuleException:Exception
{
    public DuplicateRuleException(INotificationRule newRule):base($"A rule already exists with id {newRule.RuleId}") { }
    public DuplicateRuleException(INotificationMetadataRule newRule) : base($"A rule already exists with id {newRule.RuleId}") { }
}
/// <summary>
/// Wraps any parse or compile failure from Eval and keeps the original error as InnerException, so
/// callers need to catch only one type.
/// </summary>
public class FailedToParseRuleException:Exception
{
    public  FailedToParseRuleException(Exception ex) : base("Failed to parse rule", ex) { }
}
/// <summary>
/// Defines a rule for processing Notification objects 
/// Evaluates the notification against the expression and determines
/// the final destination to send the notification object to
/// </summary>
public class DynamicLinqNotificationRule : INotificationRule
{
    /// <summary>
    /// Typed as object so it can hold a Func&lt;T,bool&gt; for whichever T Eval last compiled for;
    /// it is null until the first non-wildcard Eval.
    /// </summary>
    object _compiledExpression = null;
    string _expression;

    public string RuleId { get; set; }

    public Guid TenantId { get; set; }

    public string DestinationSinkId { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public int? RetensionPeriod { get; set; }

    public DayOfWeekMultiSelection DayOfWeek { get; set; }

    public string OwnerId { get; set; }




    public string DestinationId { get ; set; }
    public bool Accept { get ; set ; }

    /// <summary>
    /// Determines if the notification must be ack'd after generation.
    /// </summary>
    public bool SetRequiresAck { get; set; }

   
    public int Priority { get ; set ; }
    /// <summary>
    /// Rules without an owner are pushed 10000 behind owned rules; for example priority 5 becomes
    /// 10005. Priorities above int.MaxValue - 10000 are excluded so the sum cannot overflow.
    /// </summary>
    public int WeightedPriority 
    { 
        get
        {  return Priority + ((string.IsNullOrEmpty(OwnerId) && Priority <= int.MaxValue - 10000) ? 10000 : 0); }
    }
    public HashSet<string> NotificationTypes { get ; set ; }
    

    public string Context { get; set; }


    /// <summary>
    /// Accept starts true. notificationTypes is copied into a new set, so duplicate names collapse
    /// and a null argument throws from the HashSet constructor.
    /// </summary>
    public DynamicLinqNotificationRule(Guid tenantId, string ruleId, string expression, string destination, IEnumerable<string> notificationTypes,
        DateTime? startTime = null, DateTime? endTime = null, int? retentionPeriod = null)
    {
        _expression = expression;
        this.RuleId = ruleId;
        TenantId = tenantId;
        DestinationSinkId = destination;
        StartTime = startTime;
        EndTime = endTime;
        RetensionPeriod = retentionPeriod;
        Accept = true;
        NotificationTypes = new HashSet<string>(notificationTypes);

    }

    /// <summary>
    /// Without a type list, the rule defaults to the single wildcard entry "*".
    /// </summary>
    public DynamicLinqNotificationRule(Guid tenantId,string ruleId, string expression, string destination,
        DateTime? startTime = null, DateTime? endTime = null, int? retentionPeriod = null)
    {
        _expression = expression;
        this.RuleId = ruleId;
        TenantId = tenantId;
        DestinationSinkId = destination;
        StartTime = startTime;
        EndTime = endTime;
        RetensionPeriod = retentionPeriod;
        Accept = true;
        NotificationTypes = new HashSet<string>();
        NotificationTypes.Add("*");

    }

    public bool Eval<T>(T notification) where T : class, IProcessableNotification
    {
        if (string.IsNullOrEmpty(_expression) || _expression == "*")
            return true;

        // Do this once and local it. This should also compile the expression as necessary
        if (_compiledExpression == null || !(_compiledExpression is Func<T, bool>))
        {
            // Recompiles when nothing is cached or the cached delegate was built for another T, so
            // alternating calls with two notification types compile again on every switch.
            try
            {
                var parsingConfig = new ParsingConfig();
                var expression = DynamicExpressionParser.ParseLambda<T, bool>(parsingConfig, true, _expression);
                //Convert to function for evaluation
                _compiledExpression = expression.Compile();
            }
            catch(Exception ex) 
            {
               // A failed parse leaves the cache unchanged, so a bad expression throws
               // FailedToParseRuleException again on every call.
               throw new FailedToParseRuleException(ex);
            }
        }

        // The cast cannot fail here, because the block above ensures the cached object is a
        // Func<T,bool>.
        return ((Func<T,bool>)_compiledExpression).Invoke(notification);

       
    }
}
/// <summary>
/// Matches the DynamicLinqNotificationRule, however the rule determines the type of metadata
/// to be applied to Notification Objects
///
/// </summary>
public class DynamicLinqNotificationMetadataRule : INotificationMetadataRule
{
    /// <summary>
    /// Uses the same lazy cache as the routing rule and holds the compiled predicate for the last T
    /// used.
    /// </summary>
    object _compiledExpression = null;
    string _expression;

    public string RuleId { get; set; }

    public Guid TenantId { get; set; }

    public string? MetaData { get; set; }
    public string DestinationId { get; set; }
    public string OwnerId { get; set; }

    public HashSet<string> NotificationTypes { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public DayOfWeekMultiSelection DayOfWeek { get; set; }

    public DynamicLinqNotificationMetadataRule(Guid tenantId,string ruleId, string expression, string metaData, IEnumerable<string> notificationTypes,
        DateTime? startTime = null, DateTime? endTime = null)
    {
        _expression = expression;
        this.RuleId = ruleId;
        TenantId = tenantId;
        MetaData = metaData;
        StartTime = startTime;
        EndTime = endTime;
        NotificationTypes = new HashSet<string>(notificationTypes);
    }

    /// <summary>
    /// Defaults to the wildcard "*", which DoNotificationTypeCheck in MetadataRuleProcessor accepts
    /// for any notification type.
    /// </summary>
    public DynamicLinqNotificationMetadataRule(Guid tenantId, string ruleId, string expression, string metaData, DateTime? startTime = null, DateTime? endTime = null)
    {
        _expression = expression;
        this.RuleId = ruleId;
        TenantId = tenantId;
        MetaData = metaData;
        StartTime = startTime;
        EndTime = endTime;
        NotificationTypes = new HashSet<string>();
        NotificationTypes.Add("*");
    }

    public bool Eval<T>(T notification) where T : class, IProcessableNotification
    {
        if (string.IsNullOrEmpty(_expression) || _expression =="*"  )
            return true;

        // Do this once and local it. This should also compile the expression as necessary
        if (_compiledExpression == null || !(_compiledExpression is Func<T, bool>))
        {
            try
            {
                var parsingConfig = new ParsingConfig();
                var expression = DynamicExpressionParser.ParseLambda<T, bool>(parsingConfig, true, _expression);
                //Convert to function for evaluation
                _compiledExpression = expression.Compile();
            }
            catch (Exception ex)
            {
                // MetadataRuleProcessor catches this exception, logs the RuleId and skips the
                // rule.
                throw new FailedToParseRuleException(ex);
            }
        }

        return ((Func<T, bool>)_compiledExpression).Invoke(notification);


    }
}
