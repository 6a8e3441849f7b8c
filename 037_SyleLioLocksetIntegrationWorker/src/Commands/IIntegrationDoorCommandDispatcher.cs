/*
 * Contract for routing one door command payload to its provider's handler.
 */
using SyleLio.Lockset.Abstract.Commands;

namespace SyleLio.Lockset.IntegrationWorker.Commands;

public interface IIntegrationDoorCommandDispatcher
{
    Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct);
}
