/*
 * Background service that logs start-up and then runs EventSourceRunnerJob until the host's
 * stopping token is cancelled; the job handles starting and stopping the source.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.IntegrationWorker.Jobs;

namespace ProtectorNet.Lockset.IntegrationWorker.Hosting;

public sealed class EventSourceRunnerHost(
    EventSourceRunnerJob job,
    ILogger<EventSourceRunnerHost> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.LogInformation("EventSourceRunnerHost started.");
        await job.RunAsync(stoppingToken).ConfigureAwait(false);
    }
}
