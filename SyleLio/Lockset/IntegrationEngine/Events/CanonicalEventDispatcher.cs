/*
 * Passes an event to each handler whose CanHandle accepts it, awaiting them one after another in
 * registration order. A failing handler is logged and the rest still run, while cancelling the
 * caller's token stops dispatch.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract.Events;

namespace ProtectorNet.Lockset.IntegrationEngine.Events;

public sealed class CanonicalEventDispatcher : ICanonicalEventDispatcher
{
    private readonly IReadOnlyList<Abstract.Events.ICanonicalEventHandler> _handlers;
    private readonly ILogger<CanonicalEventDispatcher> _logger;

    public CanonicalEventDispatcher(
        IEnumerable<Abstract.Events.ICanonicalEventHandler> handlers,
        ILogger<CanonicalEventDispatcher> logger)
    {
        // Copied once, so the set of handlers stays fixed for the life of this dispatcher.
        _handlers = handlers.ToList();
        _logger = logger;
    }

    public async Task DispatchAsync(CanonicalEvent ev, CancellationToken ct = default)
    {
        foreach (var handler in _handlers)
        {
            if (!handler.CanHandle(ev))
                continue;

            try
            {
                await handler.HandleAsync(ev, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // An OperationCanceledException raised while ct is not cancelled falls to the
                // general catch and is only logged.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Handler {Handler} failed for event {Type} TenantId={TenantId}. Other handlers will continue.",
                    handler.GetType().Name, ev.Type, ev.TenantId);
            }
        }
    }
}
