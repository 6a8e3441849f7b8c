/*
 * Defines a routing rule whose match test is a Dynamic LINQ boolean expression parsed against the
 * concrete notification type passed to Eval, with the compiled delegate cached per instance.
 * Besides the expression it carries the destination sink, an optional daily time window, a weekday
 * mask, a notification-type filter, a retention period and a priority. Both constructors create
 * accept rules, and an empty or "*" expression matches everything without parsing.
 * WeightedPriority places ownerless rules 10000 behind owned ones: Priority 5 gives 5 with an
 * OwnerId and 10005 without. Priorities above int.MaxValue - 10000 are left unchanged, since
 * adding to them would wrap to a negative number.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Linq;

namespace ProtectorNet.NCE
{
    public class DynamicLinqNotificationRule : INotificationRule
    {
        private string _expression = default;
        /// <summary>
        /// Caches the delegate built for the last T seen by Eval; it is stored as object because
        /// the type parameter varies per call.
        /// </summary>
        private object _compiledExpression;

        /// <inheritdoc />
        public string RuleId { get; set; }
        /// <inheritdoc />
        public Guid TenantId { get; set; }
        /// <inheritdoc />
        public string DestinationSinkId { get; set; }
        /// <inheritdoc />
        public DateTime? StartTime { get; set; }
        /// <inheritdoc />
        public DateTime? EndTime { get; set; }
        /// <inheritdoc />
        public int? RetensionPeriod { get; set; }
        /// <inheritdoc />
        public DayOfWeekMultiSelection DayOfWeek { get; set; }
        /// <inheritdoc />
        public string OwnerId { get; set; }
        /// <inheritdoc />
        public string DestinationId { get; set; }
        /// <inheritdoc />
        public bool Accept { get; set; }
        /// <inheritdoc />
        public int Priority { get; set; }
        /// <inheritdoc />
        public int WeightedPriority => Priority + ((string.IsNullOrEmpty(OwnerId) && Priority <= int.MaxValue - 10000) ? 10000 : 0);

        /// <inheritdoc />
        public HashSet<string> NotificationTypes { get; set; }
        /// <inheritdoc />
        public bool SetRequiresAck { get; set; }

        /// <inheritdoc />
        public string Context { get; set; }

        /// <summary>
        /// The types are copied into a new set, so later changes to the caller's collection do not
        /// affect the rule.
        /// </summary>
        public DynamicLinqNotificationRule(Guid tenantId, string ruleId, string expression,
            string destination, IEnumerable<string> notificationTypes, DateTime? startTime = null, DateTime? endTime = null, int? retentionPeriod = null)
        {
            _expression = expression;
            RuleId = ruleId;
            TenantId = tenantId;
            DestinationSinkId = destination;
            StartTime = startTime;
            EndTime = endTime;
            RetensionPeriod = retentionPeriod;
            // Accept is always true after construction; only the setter can make a rule reject.
            Accept = true;

            NotificationTypes = new HashSet<string>(notificationTypes);
        }

        /// <summary>
        /// Creates an Allow rule for the given destination
        /// </summary>
        /// <param name="ruleId">The rule id</param>
        /// <param name="destination">The destination sink id</param>
        /// <param name="startTime">Optional, time of day at which to start matching</param>
        /// <param name="endTime">Optional, the time of day that we should stop matching</param>
        /// <param name="retentionPeriod">Optional, the time (in hours) to retension the recordings</param>
        public DynamicLinqNotificationRule(Guid tenantId, string ruleId, string expression, 
            string destination, DateTime? startTime = null, DateTime? endTime = null, int? retentionPeriod = null)
        {
            _expression = expression;
            RuleId = ruleId;
            TenantId = tenantId;
            DestinationSinkId = destination;
            StartTime = startTime;
            EndTime = endTime;
            RetensionPeriod = retentionPeriod;
            Accept = true;

            NotificationTypes = new HashSet<string>();
            NotificationTypes.Add("*");
        }

        /// <inheritdoc />
        public bool Eval<T>(T notification) where T : class, IProcessableNotification
        {
            // Handle pre-existing rules that had no expression
            if (string.IsNullOrEmpty(_expression) || _expression == "*")
                return true;

            // Reuse requires the cached delegate to convert to Func<T, bool>, so a call with an
            // unrelated T replaces the cache, and alternating such types recompiles on every
            // switch.
            if (_compiledExpression == null || _compiledExpression as Func<T, bool> == null)
            {
                try
                {
                    ParsingConfig config = new ParsingConfig();
                    // The lambda parameter is T itself, so members named in the expression must
                    // exist on T; an unknown member fails here and surfaces as
                    // FailedToParseRuleException.
                    var parsedExpression = DynamicExpressionParser.ParseLambda<T, bool>(config, true, _expression);
                    _compiledExpression = parsedExpression.Compile();
                }
                catch (Exception ex)
                {
                    throw new FailedToParseRuleException(ex);
                }
            }

            // cache the compiled expression for performance/reuse
            // this works because the current interface does not allow for a rule to be modified once submitted.
            // if we allow updates or perform translation of rules from client dsl, then we need to put some thought
            // into validating relevant inferace cache vs expression string cache
            return ((Func<T, bool>)_compiledExpression)(notification);
        }
    }
}
