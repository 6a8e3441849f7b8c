/*
 * Keeps one live WebSocket per tenant and integrator pair to the device server's event endpoint
 * and re-raises whatever arrives as events. ConnectAsync opens the socket, sends the session id as
 * the first text frame, registers the connection and starts ReceiveLoop on the thread pool.
 * ReceiveLoop forwards each received text to OnMessageReceived until the server closes, an error
 * occurs or cancellation is requested, then unregisters the pair and raises OnDisconnected, unless
 * Disconnect already removed it.
 * Disconnect and DisconnectAll cancel and dispose registered sockets, and every method reads or
 * changes the shared _connections map.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace ProtectorNet.Biometrics.Suprema.Server
{
    public class SupremaWebSocketClient
    {
        private CancellationTokenSource _cts;
        private readonly ILogger<SupremaWebSocketClient> _logger;
        private readonly object _lock = new();

        /// <summary>
        /// Keyed by tenant and integrator, so one integrator id can be connected under several
        /// tenants at once. A key present here makes ConnectAsync return without connecting.
        /// </summary>
        private readonly ConcurrentDictionary<(Guid TenantId, int IntegratorId), WebSocketContext> _connections = new();

        /// <summary>
        /// Subscribers receive the tenant id, the integrator id and the decoded text of each
        /// received chunk.
        /// </summary>
        public event Action<Guid, int, string> OnMessageReceived;
        public event Action<Guid, int, string> OnError;
        public event Action<Guid, int> OnDisconnected;
 

        public SupremaWebSocketClient(ILogger<SupremaWebSocketClient> logger)
        {
            _logger = logger;
        }

        public bool IsConnected => _connections.Values.Any(c => c.Client.State == WebSocketState.Open);

        public async Task ConnectAsync(string address, string sessionId, Guid tenantId, int integratorId)
        {
            var key = (tenantId, integratorId);
            address = address.Trim().TrimEnd('/');
            // Only the key's presence is checked, not the socket state, so a caller that wants a
            // fresh connection must call Disconnect first.
            if (_connections.ContainsKey(key))
            {
                Console.WriteLine($"[{tenantId}] Already connected to integrator {integratorId}");
                return;
            }

            var client = new ClientWebSocket();
            var cts = new CancellationTokenSource();

            // Compose secure WebSocket URI
            var wsUrl = new Uri($"wss://{new Uri(address).Host}:{new Uri(address).Port}/wsapi");

            try
            {
                await client.ConnectAsync(wsUrl, cts.Token);

                // Send session ID message (Suprema protocol requirement)
                var sessionMessage = Encoding.UTF8.GetBytes("bs-session-id=" + sessionId);
                await client.SendAsync(new ArraySegment<byte>(sessionMessage), WebSocketMessageType.Text, true, cts.Token);

                // The context is stored only after both the connect and the session-id send
                // succeed. On any failure nothing is registered and OnError reports the message,
                // so a later ConnectAsync for the same key tries again.
                var context = new WebSocketContext
                {
                    Client = client,
                    Cancellation = cts
                };

                if (!_connections.TryAdd(key, context))
                {
                    cts.Cancel();
                    client.Dispose();
                    cts.Dispose();
                    Console.WriteLine($"[{tenantId}] Already connected to integrator {integratorId}");
                    return;
                }

                context.ReceiveTask = Task.Run(() => ReceiveLoop(tenantId, integratorId, client, cts.Token));
                Console.WriteLine($"[{tenantId}] Connected to integrator {integratorId} at {address}");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[{tenantId}] Connection failed for {nameof(SupremaWebSocketClient)} integrator {integratorId}: {ex.Message}");
                OnError?.Invoke(tenantId, integratorId, "Connection failed: " + ex.Message);
                client.Dispose();
                cts.Dispose();
            }
        }


        /// <summary>
        /// Every way out of this method, whether a server close, an exception, cancellation or a
        /// non-Open state, ends by removing this connection's entry, disposing it and raising
        /// OnDisconnected, unless Disconnect already removed that entry.
        /// </summary>
        private async Task ReceiveLoop(Guid tenantId, int integratorId, ClientWebSocket client, CancellationToken token)
        {
            var buffer = new byte[8192];

            try
            {
                while (client.State == WebSocketState.Open && !token.IsCancellationRequested)
                {
                    // Each result is decoded on its own using only result.Count bytes. A message
                    // longer than the 8192-byte buffer therefore reaches subscribers as several
                    // separate strings.
                    var result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), token);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        _logger.LogInformation($"[{nameof(SupremaWebSocketClient)}-{tenantId}] WebSocket closed by server for integrator {integratorId}");
                        // Answers the server's close frame so the close handshake completes before
                        // the loop exits.
                        await client.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", token);
                        break;
                    }

                    var message = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    OnMessageReceived?.Invoke(tenantId, integratorId, message);
                }
            }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested)
                {
                    _logger.LogError(ex, $"[{nameof(SupremaWebSocketClient)}-{tenantId}] Receive error for integrator {integratorId}: {ex.Message}");
                    OnError?.Invoke(tenantId, integratorId, "Receive error: " + ex.Message);
                }
            }
            var key = (tenantId, integratorId);
            if (_connections.TryGetValue(key, out var context) && context.Client == client
                && _connections.TryRemove(new KeyValuePair<(Guid TenantId, int IntegratorId), WebSocketContext>(key, context)))
            {
                client.Dispose();
                context.Cancellation.Dispose();
                OnDisconnected?.Invoke(tenantId, integratorId);
            }
        }

        /// <summary>
        /// Removes the entry first, then cancels the token so ReceiveLoop stops, and then disposes
        /// the socket. A pair that is not registered does nothing and raises no event.
        /// </summary>
        public void Disconnect(Guid tenantId, int integratorId)
        {
            if (_connections.TryRemove((tenantId, integratorId), out var context))
            {
                context.Cancellation.Cancel();
                context.Client.Dispose();
                Console.WriteLine($"[{tenantId}] Disconnected from integrator {integratorId}");
                OnDisconnected?.Invoke(tenantId, integratorId);
            }
        }

        /// <summary>
        /// Copies the keys to a list first, because each Disconnect removes entries from the map
        /// being walked.
        /// </summary>
        public void DisconnectAll()
        {
            foreach (var key in _connections.Keys.ToList())
            {
                Disconnect(key.TenantId, key.IntegratorId);
            }
        }

        /// <summary>
        /// Holds what one connection owns: the socket, the source whose cancellation stops its
        /// receive loop, and that loop's task.
        /// </summary>
        private class WebSocketContext
        {
            public ClientWebSocket Client { get; set; }
            public CancellationTokenSource Cancellation { get; set; }
            public Task ReceiveTask { get; set; }
        }
    }
}
