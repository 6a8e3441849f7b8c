/*
 * Starts every registered event source with a callback that processes each raw event directly
 * through EventProcessingPipeline in a new scope, with no queueing or gateway limiting. It then
 * idles until the host stops. Shutdown stops each source before the base host stop.
 * RestartSourceAsync stops and starts again the single source that matches a config id, using the
 * same callback.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.IntegrationWorker.Processing;

namespace ProtectorNet.Lockset.IntegrationWorker.Hosting;

public sealed class IntegrationEventSourceHost(
    IEnumerable<IIntegrationEventSource> sources,
    IServiceProvider rootSp,
    ILogger<IntegrationEventSourceHost> logger
) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        foreach (var source in sources)
        {
            logger.LogInformation("Starting event source: {Key}", source.IntegrationKey.Value);
            // Sources start one after another, so if one StartAsync throws the remaining sources
            // are not started.
            await source.StartAsync(OnRawEventAsync, stoppingToken).ConfigureAwait(false);
        }

        // Keep host alive until cancellation
        try { await Task.Delay(Timeout.Infinite, stoppingToken).ConfigureAwait(false); }
        catch (OperationCanceledException) { /* graceful shutdown */ }
    }

    public override async Task StopAsync(CancellationToken ct)
    {
        foreach (var src in sources)
        {
            // Each stop is caught and logged so one failing source does not keep the others from
            // stopping.
            try { await src.StopAsync(ct).ConfigureAwait(false); }
            catch (Exception ex) { logger.LogWarning(ex, "StopAsync failed for source {Key}", src.IntegrationKey.Value); }
        }
        await base.StopAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Callback supplied to each event source. Each event is processed in its own scope.
    /// </summary>
    private async Task OnRawEventAsync(RawIntegrationEvent raw, CancellationToken ct)
    {
        // The scope is disposed once the event has been processed, so scoped services are never
        // shared between events.
        using var scope = rootSp.CreateScope();
        var eventPipeline = scope.ServiceProvider.GetRequiredService<EventProcessingPipeline>();

        logger.LogDebug("Raw event: Provider={Provider} Topic={Topic}", raw.IntegrationKey.Value, raw.Topic);
        await eventPipeline.ProcessAsync(raw, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Restarts a specific source after its config was updated.
    /// </summary>
    public async Task RestartSourceAsync(int configId, CancellationToken ct)
    {
        var source = sources.FirstOrDefault(s => s.ConfigId == configId);
        // An unknown config id is a silent no-op.
        if (source is null) return;

        logger.LogInformation("Restarting MQTT source after config update. ConfigId={Id}", configId);
        await source.StopAsync(ct);
        await source.StartAsync(OnRawEventAsync, ct);
    }
}
