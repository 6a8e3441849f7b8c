/*
 * Maps an execution scope to the ScopeKey passed to IWorkflowQueue.EnqueueAsync, so the chosen
 * granularity decides which work shares a lane.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Queueing;

using ProtectorNet.Lockset.Abstract.Models;

/// <summary>
/// Gateway-level workflows should serialize per gateway.
/// Lockset-level operations can run in parallel but still benefit from key-level serialization.
/// </summary>
public interface IQueueKeyStrategy
{
    ScopeKey GetKey(ExecutionScope scope);
}
