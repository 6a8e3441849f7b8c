/*
 * Starts the UDP alarm server with a licensed SDK instance when the host starts, and stops the
 * server and releases the SDK when the host stops. The SDK is created in the constructor and must
 * have its license key set before the server is started with it. A failed start is logged and
 * swallowed, so the host keeps running without a listening server.
 */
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
        private readonly InteractiveSDK _sdk;

        readonly RENBELIXAlarmUDPServer _renbelixUDPServer;
        readonly ILogger<HostedService> _logger;
        readonly RENBELIXServerSettings _settings;

        readonly byte[] _licenseKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        

        public HostedService(
            RENBELIXAlarmUDPServer renbelixUDPServer,
            IOptions<RENBELIXServerSettings> settings,
            ILogger<HostedService> logger
            )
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
            try
            {
                _sdk.LicenseManager.LicenseKey = _licenseKey;
                // Listens on all local interfaces at the port taken from the bound settings.
                _renbelixUDPServer.Start(_sdk, IPAddress.Any, _settings.Port);
                
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to start RENBELIX server " + e.Message);
            }
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // The IsRunning check means a server that failed to start is not stopped.
            if (_renbelixUDPServer.IsRunning)
                _renbelixUDPServer.Stop();

            Dispose();
            return Task.CompletedTask;
        }

    }
}
