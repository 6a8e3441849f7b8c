/*
 * Keeps the SDK instance and the UDP alarm server alive for the lifetime of the host. The
 * constructor creates the SDK itself and receives the UDP server and settings from the container.
 * StartAsync gives the SDK its license key and then starts the server on all interfaces at the
 * configured port. StopAsync stops the server if it is running and then disposes the SDK. A
 * failure to start is logged, not rethrown, so the host keeps running without a listening server.
 */
using App.RENBELIXServer.SDK;
using App.RENBELIXServer.Server;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace App.RENBELIXServer
{
    public class HostedService : IHostedService, IDisposable
    {
        /// <summary>
        /// Created in the constructor rather than injected, so this class owns it and releases it
        /// in Dispose.
        /// </summary>
        private readonly InteractiveSDK _sdk;
        private readonly RENBELIXAlarmUDPServer _renbelixUDPServer;
        private readonly ILogger<HostedService> _logger;
        private readonly RENBELIXServerSettings _settings;
        private readonly byte[] _licenseKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public HostedService(RENBELIXAlarmUDPServer renbelixUDPServer,
            IOptions<RENBELIXServerSettings> settings,
            ILogger<HostedService> logger)
        {
            _sdk = new InteractiveSDK();
            _renbelixUDPServer = renbelixUDPServer;
            _settings = settings.Value;
            _logger = logger;
        }

        public void Dispose()
        {
            _sdk.Dispose();
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Assigned before Start, so the SDK already carries the key when the server receives
            // it.
            _sdk.LicenseManager.LicenseKey = _licenseKey;
            try
            {
                // IPAddress.Any listens on every local interface; the port comes from the bound
                // RENBELIXServerSettings section.
                _renbelixUDPServer.Start(_sdk, IPAddress.Any, _settings.Port);
            }
            catch (Exception ex)
            {
                // Only the message is logged, without the stack trace, and StartAsync still
                // completes as if start had succeeded.
                _logger.LogError("Failed to start RENBELIX server " + ex.Message);
            }

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Stopping stops a running server and disposes the SDK, and the host may call Dispose again afterwards.
            if (_renbelixUDPServer.IsRunning)
                _renbelixUDPServer.Stop();
            Dispose();
            return Task.CompletedTask;
        }
    }
}
