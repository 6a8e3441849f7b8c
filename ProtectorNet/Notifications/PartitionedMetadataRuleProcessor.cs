/*
 * Keeps only the metadata rules that apply to the notification's partition, then defers to the
 * base MetadataRuleProcessor.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Notifications
{
    public class PartitionedMetadataRuleProcessor : MetadataRuleProcessor
    {
        public PartitionedMetadataRuleProcessor(ITimeProvider timeProvider,
                                                ILogger<PartitionedMetadataRuleProcessor> log)
            : base(timeProvider, log)
        {
        }

        public override MetadataRuleProcessorResult Process<T>(Guid tenantId, IEnumerable<INotificationMetadataRule> rules, T notification) 
        {
            // A null notification returns a result built from the tenant id alone, without calling
            // the base processor.
            if (notification == null)
                return new MetadataRuleProcessorResult(tenantId);

            // Rules of other types always pass, while partitioned rules pass only when PartitionId
            // matches. For example, with rules in partitions 1 and 2 and a partition-2
            // notification, the partition-1 rule is dropped.
            IEnumerable<INotificationMetadataRule> relevantRules = rules.Where(e=>(e is PartitionedNotificationMetadataRule ? ((e as PartitionedNotificationMetadataRule) is { } && (e as PartitionedNotificationMetadataRule).PartitionId == notification.PartitionId) : true));
            return base.Process<T>(tenantId, relevantRules, notification);
        }
    }
}
