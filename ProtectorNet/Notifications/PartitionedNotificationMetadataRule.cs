/*
 * A dynamic-LINQ metadata rule tied to one partition. PartitionedMetadataRuleProcessor keeps it
 * only for notifications whose PartitionId equals its own.
 */
using System;
using ProtectorNet.NCE;
using System.Collections.Generic;

namespace ProtectorNet.Notifications
{
    public class PartitionedNotificationMetadataRule : DynamicLinqNotificationMetadataRule
    {
        public int PartitionId { get; set; }
        /// <summary>
        /// Both constructors pass everything except partitionId to the base. The second omits
        /// notification types, leaving them to the base constructor.
        /// </summary>
        public PartitionedNotificationMetadataRule(Guid tenantId, string ruleId, string expression, string metaData, IEnumerable<string> notificationTypes, int partitionId, DateTime? startTime = null, DateTime? endTime = null)
            :base(tenantId, ruleId, expression, metaData, notificationTypes, startTime, endTime)
        {
            PartitionId = partitionId;
        }

        public PartitionedNotificationMetadataRule(Guid tenantId, string ruleId, string expression, string metaData, int partitionId, DateTime? startTime = null, DateTime? endTime = null)
            : base(tenantId, ruleId, expression, metaData, startTime, endTime)
        {
            PartitionId = partitionId;
        }
    }

}
