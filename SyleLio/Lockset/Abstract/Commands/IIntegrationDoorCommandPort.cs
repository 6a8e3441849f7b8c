/*
 * Vendor-side door-command executor, named by the provider string that resolvers match on.
 */
using ProtectorNet.Lockset.IntegrationWorker.Commands;

namespace ProtectorNet.Lockset.Abstract.Commands;

public interface IIntegrationDoorCommandPort
{
    public string Provider { get; }
    Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct);
}
