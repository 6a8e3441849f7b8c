/*
 * Targets a whole customer or a set of that customer's partitions.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class TargetCustomerOrPartitionEventArgs : LinkEventArgsBase
    {
        /// <summary>
        /// With params, callers can list ids inline. A null array leaves PartitionIds null, and
        /// passing no ids gives an empty array.
        /// </summary>
        public TargetCustomerOrPartitionEventArgs(Guid tenantId, int customerId, params int[] partitionIds)
            : base(tenantId, customerId)
        {
            PartitionIds = partitionIds;
        }

        public IEnumerable<int> PartitionIds { get; }
    }
}
