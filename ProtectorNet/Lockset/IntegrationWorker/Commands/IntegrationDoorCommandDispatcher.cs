/*
 * Builds a case-insensitive map from provider name to door command handler once, then forwards
 * each payload to the handler matching its Provider.
 */
using ProtectorNet.Lockset.Abstract.Commands;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

/// <summary>Förenklad provider-dispatch (utan IKeyedServiceProvider-beroende).</summary>
public sealed class IntegrationDoorCommandDispatcher : IIntegrationDoorCommandDispatcher
{
    private readonly IReadOnlyDictionary<string, IIntegrationDoorCommandHandler> _handlers;

    /// <summary>
    /// Duplicate providers, including ones that differ only in case, make ToDictionary throw, so
    /// construction fails rather than picking one handler.
    /// </summary>
    public IntegrationDoorCommandDispatcher(IEnumerable<IIntegrationDoorCommandHandler> handlers)
        => _handlers = handlers.ToDictionary(h => h.Provider, StringComparer.OrdinalIgnoreCase);

    public Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct)
    {
        if (!_handlers.TryGetValue(payload.Provider, out var handler))
            throw new InvalidOperationException($"No handler registered for provider '{payload.Provider}'.");

        return handler.ExecuteAsync(payload, ct);
    }
}
