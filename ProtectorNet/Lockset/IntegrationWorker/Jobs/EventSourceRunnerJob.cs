/*
 * Starts one event source with a callback that only enqueues, then waits for cancellation and
 * stops the source. Each raw event becomes a work item keyed by its lockset id, or by its gateway
 * id when the lockset id is blank, so events for the same lock share a key. When the event names a
 * gateway, the work first takes a permit from the gateway limiter and holds it until the pipeline
 * finishes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.IntegrationWorker.Processing;
using ProtectorNet.Lockset.IntegrationWorker.Queue;
using ProtectorNet.Utilities.Queueing;

namespace ProtectorNet.Lockset.IntegrationWorker.Jobs;

public sealed class EventSourceRunnerJob(
    IIntegrationEventSource eventSource,
    IScopedWorkQueue queue,
    ILockScopeResolver lockScopeResolver,
    Microsoft.Extensions.Logging.ILogger<Integrations.DormaKaba.Eplex.DormaPayloadProvider> logger)
{
    public async Task RunAsync(CancellationToken ct)
    {
        await eventSource.StartAsync((rawEvent, token) =>
        {
            // Enqueueing is synchronous and the callback completes at once, so the source never
            // waits for processing.
            Enqueue(rawEvent);
            return Task.CompletedTask;
        }, ct).ConfigureAwait(false);

        // Blocks until ct is cancelled; the cancellation is swallowed and the finally block stops
        // the source either way.
        try { await Task.Delay(Timeout.Infinite, ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        finally { await eventSource.StopAsync(ct).ConfigureAwait(false); }
    }

    private void Enqueue(RawIntegrationEvent rawEvent)
    {
        // LockScopeKey = <IntegrationKey>:<ExternalLockId> — event.LocksetExternalId مصدر الحقيقة.
        // Fallback: gateway id when the event carries no lockset id.
        var extLock = !string.IsNullOrWhiteSpace(rawEvent.LocksetExternalId)
            ? rawEvent.LocksetExternalId
            : rawEvent.GatewayExternalId;
        // Example: with both ids blank no scope key can be built, so the event is logged and never
        // queued.
        if (string.IsNullOrWhiteSpace(extLock))
        {
            logger.LogWarning("Event dropped — no scope. Topic={T} Kind={K}", rawEvent.Topic, rawEvent.ExternalEventId);
            return;
        }

        var lockScope = LockScopeKey.ForLock(rawEvent.IntegrationKey, ExternalRef.From(extLock));
        var gwScope = string.IsNullOrWhiteSpace(rawEvent.GatewayExternalId)
            ? null
            : GatewayScopeKey.ForGateway(rawEvent.IntegrationKey, ExternalRef.From(rawEvent.GatewayExternalId));

        queue.Enqueue(new ScopedWorkItem(
            ScopeKey: lockScope,
            Operation: "event.process",
            Work: async (sp, ct) =>
            {
                // Services come from the provider handed to the work delegate, not from
                // constructor fields.
                var pipeline = sp.GetRequiredService<EventProcessingPipeline>();
                if (gwScope is not null)
                {
                    // Backpressure within gateway.
                    var limiter = sp.GetRequiredService<IGatewayLimiter>();
                    // The permit is released when this using ends, after ProcessAsync returns or
                    // throws.
                    using var _ = await limiter.AcquireAsync(
                        gatewayScopeKey: gwScope,
                        integrationKey: rawEvent.IntegrationKey.Value,
                        ct: ct);
                    await pipeline.ProcessAsync(rawEvent, ct);
                }
                else
                {
                    await pipeline.ProcessAsync(rawEvent, ct);
                }
            },
            Priority: WorkPriority.Event,
            CorrelationId: rawEvent.CorrelationId
        ));
    }
}
