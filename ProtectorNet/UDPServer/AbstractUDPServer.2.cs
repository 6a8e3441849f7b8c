/*
 * Binds a UDP socket to an address and port, then loops to receive datagrams and passes each one
 * to a session for its sender, keyed by "address:port". The subclass supplies sessions through
 * CreateSession the first time a sender appears, and _clients keeps them for later datagrams.
 * Start sets IsRunning before binding and clears it if binding throws. The loop runs until Stop
 * clears IsRunning and closes the socket. Dispose calls Stop only while running.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;

namespace ProtectorNet.UDPServer
{
    public abstract class AbstractUDPServer : IUDPServer, IDisposable
    {
        protected readonly ILogger _logger;
        protected readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Each remote endpoint maps to one session. Entries are added on the first datagram from a
        /// sender, and this code never removes them.
        /// </summary>
        protected readonly ConcurrentDictionary<string, IUDPSession> _clients = new();
        protected UdpClient? listener;
        public bool IsRunning { get; private set; }
        public int Port { get; private set; }

        public AbstractUDPServer(ILogger logger, IServiceScopeFactory serviceScopeFactory)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        public async void Start(IPAddress address, int port)
        {
            if (IsRunning)
                throw new InvalidOperationException("UDPServer already started");

            // Set before binding so that a second Start call throws. It is reset to false if the
            // bind fails.
            IsRunning = true;
            Port = port;

            try
            {
                listener = new UdpClient();
                listener.AllowNatTraversal(true);
                // This must be set before Bind, because the option cannot change once the socket
                // is bound.
                listener.ExclusiveAddressUse = false;
                listener.Client.Bind(new IPEndPoint(address, port));
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to start RENBELIX server: {0}", ex.Message);
                IsRunning = false;
                return;
            }

            // After Stop clears IsRunning and closes the socket, the pending receive throws and is
            // caught below, and then this condition ends the loop.
            while (IsRunning && listener != null)
            {
                try
                {
                    var recievedResult = await listener.ReceiveAsync().ConfigureAwait(false);
                    var endpoint = recievedResult.RemoteEndPoint;
                    var id = $"{endpoint.Address}:{endpoint.Port}";
                    var client = _clients.GetOrAdd(id, (newId) => CreateSession(endpoint, newId));
                    // The next receive waits for this call to finish, so datagrams are handled one
                    // at a time in arrival order. The returned bool is not read.
                    await client.ProcessReceivedData(recievedResult.Buffer);
                }
                catch (Exception ex)
                {
                    // Catching here keeps the loop alive. The exception raised when Stop closes
                    // the socket is also logged here.
                    _logger.LogError(ex, "Error Recieving data");
                }
            }
        }

        public abstract IUDPSession CreateSession(IPEndPoint endpoint, string id);

        public void Stop()
        {
            // Calling Stop twice throws, so Dispose checks IsRunning first.
            if (!IsRunning)
                throw new InvalidOperationException("UDP Server not running");

            IsRunning = false;

            _logger.LogInformation("Stopping UDP Server on port {0}", Port);
            try
            {
                _logger.LogDebug("Tearing down UDP listener");
                listener?.Close();
            }
            catch { }
        }

        public void Dispose()
        {
            _logger.LogDebug("Dispose is called");
            if (IsRunning)
                Stop();
        }
    }
}
