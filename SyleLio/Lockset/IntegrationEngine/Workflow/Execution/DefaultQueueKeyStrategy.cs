/*
 * Maps each kind of execution scope to its queue key, so all work for the same gateway, lock,
 * customer partition or global integration shares one key. Any other ExecutionScope subtype throws
 * ArgumentOutOfRangeException with the subtype name.
 */
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.IntegrationEngine.Queueing;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;

public sealed class DefaultQueueKeyStrategy : IQueueKeyStrategy
{
    public ScopeKey GetKey(ExecutionScope scope) => scope switch
    {
        ExecutionScope.GatewayScope g => QueueKeys.Gateway(g.IntegrationKey, g.GatewayExternalId),
        ExecutionScope.LocksetScope l => QueueKeys.Lockset(l.IntegrationKey, l.LocksetExternalId),
        ExecutionScope.PartitionScope p => QueueKeys.Partition(p.IntegrationKey, p.CustomerId, p.PartitionId),
        ExecutionScope.GlobalScope gs => QueueKeys.Global(gs.IntegrationKey),
        _ => throw new ArgumentOutOfRangeException(nameof(scope), scope.GetType().Name)
    };
}
