/*
 * Defines a metadata rule whose match test is a Dynamic LINQ boolean expression over
 * StoredNotification, compiled on the first Eval and cached in the instance. MetadataRuleProcessor
 * applies the type, weekday and time-window filters first and then calls Eval. On a match it adds
 * the rule's space-separated MetaData tags and its Options under OwnerId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace ProtectorNet.NCE
{
    public class DynamicLinqNotificationMetadataRule : INotificationMetadataRule
    {
        /// <summary>
        /// Holds the compiled Func&lt;StoredNotification, bool&gt; as object, so Eval can test it
        /// against the caller's T.
        /// </summary>
        private object _compiledExpression;
        private string _expression = default;

        public string RuleId { get; set; }

        public Guid TenantId { get; set; }

        public string MetaData { get; set; }

        /// <inheritdoc />
        public string DestinationId { get; set; }
        public string OwnerId { get; set; }

        public HashSet<string> NotificationTypes { get; set; }

        public DateTime? StartTime { get; set; }

        /// <inheritdoc />
        public DateTime? EndTime { get; set; }

        /// <inheritdoc />
        public DayOfWeekMultiSelection DayOfWeek { get; set; }

        /// <summary>
        /// Options that are to be applied to the notfications Output
        /// this is normally read in the metadata process to modify the notifications destination
        /// object. 
        /// An exmaple option is "ptz_action"=>"zoom", "ptz_zoom"=>"1", "ptz_snapshot"=>"true"
        /// options are added to the results inside the MetaData Result set with the owner of the 
        /// notification being the owner of this rule.  If multiple rules that match a single notification
        /// both have an option defined (such as "color_isred" then the last rule to provide a value for the color_isred option wins).
        /// You can use this feature to apply generic settings by an owner, and then selectivly override them for
        /// specific notifications based on rules.
        /// </summary>
        public Dictionary<string, string> Options { get; set; }

        /// <summary>
        /// NotificationTypes may mix exact types, "!" exclusions and "*"; a null notificationTypes
        /// throws from the HashSet constructor.
        /// </summary>
        public DynamicLinqNotificationMetadataRule(Guid tenantId, string ruleId, string expression,
            string metaData, IEnumerable<string> notificationTypes, DateTime? startTime = null, DateTime? endTime = null)
        {
            _expression = expression;
            RuleId = ruleId;
            TenantId = tenantId;
            MetaData = metaData;
          
            StartTime = startTime;
            EndTime = endTime;

            NotificationTypes = new HashSet<string>(notificationTypes);
            Options = new Dictionary<string, string>();
        }

        /// <summary>
        /// Matches every notification type and leaves Options null, which AddOptions ignores, so a
        /// rule built this way contributes only MetaData tags until Options is set.
        /// </summary>
        public DynamicLinqNotificationMetadataRule(Guid tenantId, string ruleId, string expression,
            string metaData, DateTime? startTime = null, DateTime? endTime = null)
        {
            _expression = expression;
            RuleId = ruleId;
            TenantId = tenantId;
            MetaData = metaData;

            StartTime = startTime;
            EndTime = endTime;

            NotificationTypes = new HashSet<string>();
            NotificationTypes.Add("*");
        }

        public virtual bool Eval<T>(T notification) where T : class, IProcessableNotification
        {
            // Handle pre-existing rules that had no expression
            if (string.IsNullOrEmpty(_expression) || _expression == "*")
                return true;

            // A notification that is not a StoredNotification becomes null here and is passed to
            // the compiled expression as null.
            var storedResult = notification as StoredNotification;

            // The cached delegate is reused only when it converts to Func<T, bool>, which holds
            // when T is StoredNotification or derives from it; for any other T the expression is
            // parsed and compiled again on every call.
            if (_compiledExpression == null || _compiledExpression as Func<T, bool> == null)
            {
                try
                {
                    ParsingConfig config = new ParsingConfig();
                    var parsedExpression = DynamicExpressionParser.ParseLambda<StoredNotification, bool>(config, true, _expression);
                    _compiledExpression = parsedExpression.Compile();
                }
                catch (Exception ex)
                {
                    // Parse and compile errors are wrapped here; MetadataRuleProcessor catches
                    // them, logs the rule id and skips that rule.
                    throw new FailedToParseRuleException(ex);
                }

            }

            // cache the compiled expression for performance/reuse
            // this works because the current interface does not allow for a rule to be modified once submitted.
            // if we allow updates or perform translation of rules from client dsl, then we need to put some thought
            // into validating relevant inferace cache vs expression string cache
            return ((Func<StoredNotification, bool>)_compiledExpression)(storedResult);
        }
    }
}
