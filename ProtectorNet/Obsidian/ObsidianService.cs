/*
 * Hosted service that starts the Obsidian client at host startup when link credentials are stored,
 * and stops it at shutdown. It also follows the credential store's update event: new credentials
 * start the client and cleared credentials stop it. Every failure is logged rather than rethrown,
 * so this link never makes host start or stop fail.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Obsidian
{
    public class ObsidianService : IHostedService
    {
        private readonly ILogger<ObsidianService> _logger;
        private readonly LinkCredentialStore _linkKeystore;
        private readonly ObsidianSignalRClientV2 _signalRClient;

        public ObsidianService(ILogger<ObsidianService> logger, LinkCredentialStore linkKeystore, ObsidianSignalRClientV2 signalRClient)
        {
            _logger = logger;
            _linkKeystore = linkKeystore;
            // Subscribing in the constructor means updates are handled from construction on, even
            // before StartAsync runs.
            _linkKeystore.CredentialUpdate += OnCredentialUpdate;
            _signalRClient = signalRClient;
        }
        /// <summary>
        /// As an async void handler, its exceptions cannot reach the event raiser, so all of them
        /// are caught and logged here.
        /// </summary>
        private async void OnCredentialUpdate(object? sender, OnCredentialUpdate e)
        {
            try
            {
                if (e.Credentials == null)
                    await _signalRClient.StopAsync(CancellationToken.None);
                else
                    await _signalRClient.StartAsync(e.Credentials, CancellationToken.None);
            }
            catch (Exception ex) 
            {
                _logger.LogError(ex, "Failed to start/stop Obsidian SignalR connection");
            }
        }
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                // With no stored credentials nothing starts, and a later credential update will
                // start the client.
                var creds = await _linkKeystore.Load();
                if(creds == null)
                    _logger.LogInformation("No Obsidian Credentials Found, Skipping SignalR startup.");
                else
                    _logger.LogInformation("Starting Obsidian SignalR Connection");

                
                if(creds != null)
                    await _signalRClient.StartAsync(creds, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start SignalR connection to Obsidian");
            }
        }
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            try
            {
                await _signalRClient.StopAsync(cancellationToken);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to stop SignalR connection to Obsidian");
            }
        }
    }
}
