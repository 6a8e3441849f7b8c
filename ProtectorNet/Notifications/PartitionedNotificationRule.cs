/*
 * A dynamic-LINQ notification rule bound to a partition. PartitionedRuleProcessor requires every
 * rule it receives to be of this type and filters them on PartitionId.
 */
using ProtectorNet.Db;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Notifications
{

    public class PartitionedNotificationRule : DynamicLinqNotificationRule
    {
        public int PartitionId { get; set; }
        /// <summary>
        /// Apart from partitionId, which is stored here, all arguments go to the base, including
        /// the optional retention period. The second overload leaves notification types to the
        /// base.
        /// </summary>
        public PartitionedNotificationRule(Guid tenantId, string ruleId, string expression, string destination, IEnumerable<string> notificationTypes, int partitionId, DateTime? startTime = null, DateTime? endTime = null, int? retentionPeriod = null)
            :base(tenantId, ruleId, expression, destination, notificationTypes, startTime, endTime, retentionPeriod)
        {
            PartitionId = partitionId;
        }

        public PartitionedNotificationRule(Guid tenantId, string ruleId, string expression, string destination, int partitionId, DateTime? startTime = null, DateTime? endTime = null, int? retentionPeriod = null)
            : base(tenantId, ruleId, expression, destination, startTime, endTime, retentionPeriod)
        {
            PartitionId = partitionId;
        }
    }

}
