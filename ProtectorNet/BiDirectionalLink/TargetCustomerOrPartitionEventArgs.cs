/*
 * Scopes a panel-status request to a tenant, optionally narrowed to partition ids.
 */
namespace ProtectorNet.BiDirectionalLink;

public class TargetCustomerOrPartitionEventArgs : LinkEventArgsBase
{
    public IEnumerable<int> PartitionIds { get; }

    /// <summary>
    /// Because this is params, no ids gives an empty array, and a null array gives null.
    /// </summary>
    public TargetCustomerOrPartitionEventArgs(Guid tenantId, params int[] partitionIds) : base(tenantId)
    {
        PartitionIds = partitionIds;
    }
}
