/*
 * Contract for routing one door command payload to its provider's handler.
 */
using ProtectorNet.Lockset.Abstract.Commands;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public interface IIntegrationDoorCommandDispatcher
{
    Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct);
}
