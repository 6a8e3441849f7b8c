/*
 * Picks the normalizer registered for each raw event's integration key, turns the event into zero
 * or more canonical events and dispatches them one at a time in order. RouteAsync just forwards to
 * ProcessAsync.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.IntegrationEngine.Events;

namespace ProtectorNet.Lockset.IntegrationWorker.Processing;

/// <summary>
/// Resolves ILocksetEventNormalizer by IntegrationKey, produces zero-or-more CanonicalEvents
/// and hands each to ICanonicalEventDispatcher. Also serves as IIntegrationEventRouter.
/// </summary>
public sealed class EventProcessingPipeline(
    IEnumerable<ILocksetEventNormalizer> normalizers,
    ICanonicalEventDispatcher dispatcher,
    ILogger<EventProcessingPipeline> logger
) : IIntegrationEventRouter
{
    /// <summary>
    /// ToDictionary throws if two normalizers share an IntegrationKey, so construction fails on
    /// duplicate registrations.
    /// </summary>
    private readonly IReadOnlyDictionary<IntegrationKey, ILocksetEventNormalizer> _normalizers =
        normalizers.ToDictionary(n => n.IntegrationKey);

    public Task RouteAsync(RawIntegrationEvent raw, CancellationToken ct) => ProcessAsync(raw, ct);

    public async Task ProcessAsync(RawIntegrationEvent rawEvent, CancellationToken ct)
    {
        if (!_normalizers.TryGetValue(rawEvent.IntegrationKey, out var normalizer))
        {
            logger.LogWarning("No normalizer registered for IntegrationKey={Key}. Event dropped.",
                rawEvent.IntegrationKey);
            return;
        }

        var canonicalEvents = normalizer.Normalize(rawEvent);

        if (canonicalEvents is null || canonicalEvents.Count == 0)
            return;

        // Dispatch is awaited in sequence, so an exception from one event stops the rest from
        // being dispatched.
        foreach (var ev in canonicalEvents)
            await dispatcher.DispatchAsync(ev, ct).ConfigureAwait(false);
    }
}
