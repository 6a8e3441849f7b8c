/*
 * Runs a door command by asking the resolver for the port registered under the payload's provider,
 * then handing that port the payload and cancellation token.
 */
using ProtectorNet.Lockset.Abstract.Commands;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public sealed class DoorCommandProcessor : IDoorCommandProcessor
{
    private readonly IIntegrationDoorCommandPortResolver _resolver;

    public DoorCommandProcessor(IIntegrationDoorCommandPortResolver resolver)
    {
        _resolver = resolver;
    }

    public Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct)
    {
        var port = _resolver.Resolve(payload.Provider);
        return port.ExecuteAsync(payload, ct);
    }
}
