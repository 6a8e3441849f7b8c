/*
 * Hosted service that starts the RENBELIX child process when the host starts and stops it when the
 * host shuts down.
 */
using Microsoft.Extensions.Hosting;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Alarm.RENBELIX;

public class RENBELIXFeature : IHostedService {
    private readonly RENBELIXServerProcess _process;

    public RENBELIXFeature(RENBELIXServerProcess process) {
        _process = process;
    }

    public async Task StartAsync(CancellationToken cancellationToken) {
        // The bool from Start is discarded, so a disabled feature does not fail host startup.
        _process.Start();
    }
    
    public Task StopAsync(CancellationToken cancellationToken) {
        _process.Stop();
        return Task.CompletedTask;
    }
}
