/*
 * Vendor-side door-command executor, named by the provider string that resolvers match on.
 */
using SyleLio.Lockset.IntegrationWorker.Commands;

namespace SyleLio.Lockset.Abstract.Commands;

public interface IIntegrationDoorCommandPort
{
    public string Provider { get; }
    Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct);
}
