/*
 * Runs only the rules whose partition matches the notification's, and leaves their evaluation to
 * the base RuleProcessor.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Notifications
{
    public class PartitionedRuleProcessor : RuleProcessor
    {
        public PartitionedRuleProcessor(ITimeProvider timeProvider, 
                                        ILogger<RuleProcessor> logger)
            : base(timeProvider, logger)
        {
        }

        public override RuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationRule> rules, T notification) 
        {
            if (notification == null)
                return new RuleProcessorResult(tenantId);

            // Cast requires every rule to be a PartitionedNotificationRule. Any other type throws
            // InvalidCastException once the base enumerates the sequence, because Cast and Where
            // are lazy.
            IEnumerable<PartitionedNotificationRule> relevantRules = rules.Cast<PartitionedNotificationRule>().Where(e => e.PartitionId == notification.PartitionId);
            return base.Process<T>(tenantId, relevantRules, notification);
        }
    }
}
