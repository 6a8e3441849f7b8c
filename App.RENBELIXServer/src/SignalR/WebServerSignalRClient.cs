/*
 * Keeps the SignalR connection to the web server's alarm hub, dispatches the server's calls to
 * local handlers and runs the register-or-login handshake. StartAsync builds the connection once
 * and wires the lifecycle events. It registers every public method of the web-to-alarm link plus
 * Authorize, RemoveWebServerLink and SendAck, then retries the first start every 10 seconds. After
 * each connect, the link record from RENBELIXDbBufferHelper decides the path: with no record or id 0 it
 * calls NewRENBELIXServer with this gateway's public key, otherwise Login sends an encrypted proof of
 * the stored secret. _authorized records whether the last login succeeded.
 */
using System.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using App.RENBELIXServer.WebToRENBELIX;
using static System.Net.Mime.MediaTypeNames;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Security;
using App.RENBELIXServer.EventBuffer;
using ProtectorNet.Alarm.Abstract.Triggers;

namespace App.RENBELIXServer.SignalR
{
    public class WebServerSignalRClient
    {
        private readonly ILogger<WebServerSignalRClient> _logger;
        private readonly IWebToAlarmLink _webToAlarmLink;
        private readonly RENBELIXServerOptions _renbeLixServerOptions;
        private readonly PKICrypto _pkiCrypto;
        private readonly RENBELIXDbBufferHelper _renbeLixDbBufferHelper;
        /// <summary>
        /// Set only from Login's result and cleared when the connection closes or reconnects;
        /// Connection_Reconnected checks it to decide whether to repeat the handshake.
        /// </summary>
        private bool _authorized = false;
        public HubConnection? Connection { get; protected set; }
        public bool Connected => Connection is { State: HubConnectionState.Connected };
        public bool Authorized => _authorized;
        public WebServerSignalRClient(
            ILogger<WebServerSignalRClient> logger,
            IWebToAlarmLink webToAlarmLink,
            PKICrypto pkiCrypto,
            RENBELIXServerOptions renbeLixServerOptions,
            RENBELIXDbBufferHelper renbeLixDbBufferHelper)
        {
            _logger = logger;
            _webToAlarmLink = webToAlarmLink;
            _pkiCrypto = pkiCrypto;
            _renbeLixServerOptions = renbeLixServerOptions;
            _renbeLixDbBufferHelper = renbeLixDbBufferHelper;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // A second call while a connection exists does nothing; StopAsync sets Connection to
            // null so that a later start builds a new one.
            if (Connection != null)
                return;
            // Fallback hub host, used when the options give no ServerAddress; the hub path is
            // appended below.
            var serverAddress = "https://localhost:11001";

            if (!string.IsNullOrEmpty(_renbeLixServerOptions.ServerAddress))
                serverAddress = _renbeLixServerOptions.ServerAddress;
            Connection = new HubConnectionBuilder()
                .WithUrl(serverAddress + "/rt/alarmHub")
                .ConfigureLogging(e =>
                {
                    e.AddConsole();
                })
                .WithAutomaticReconnect(new VaryingRetry())
                .Build();

            Connection.Closed += Connection_Closed;
            Connection.Reconnected += Connection_Reconnected;
            Connection.Reconnecting += Connection_Reconnecting;

            // Exposes each public method of the link object to the server under its own name.
            Connection.RegisterAlarmPanelMethods(_webToAlarmLink);
            // An id of 0 is ignored. The secret arrives encrypted for this gateway's key. It is
            // decrypted and stored before Login, so a later restart can log in from the stored
            // record.
            Connection.On<int,string,string>("Authorize", async (id,publicKey,secretKey) =>
            {
                _logger.LogInformation("Authorize request received" + id.ToString());
                if(id != 0)
                {
                    try
                    {
                        var secret = _pkiCrypto.Decrypt(secretKey);
                        await _renbeLixDbBufferHelper.AddOrUpdateServerConfig(new RENBELIXServerOptions()
                        {
                            Id = id,
                            PublicKey = publicKey,
                            Secret = secret,
                        });
                        await Login(id, publicKey, secret);
                    }
                    catch(Exception ex)
                    {
                        _logger.LogError(ex.Message);
                    }
                }
            });

            Connection.On<int>("RemoveWebServerLink", async (id) =>
            {
                try
                {
                    await _renbeLixDbBufferHelper.ResetWebServerLink();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);
                }
            });

            // The server confirms a buffered event by its id, and the row is deleted so it is not
            // sent again.
            Connection.On<Guid>("SendAck", async (id) =>
            {
                try
                {
                    await _renbeLixDbBufferHelper.DeleteEventAsync(id);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);
                }
            });

            // Awaited, so StartAsync finishes only after a connect and handshake attempt, or
            // throws once the token is cancelled.
            await ConnectWithRetryAsync(Connection, cancellationToken);
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (Connection != null)
            {
                await Connection?.StopAsync(cancellationToken)!;
                Connection = null;
            }
        }

        /// <summary>
        /// Besides connection errors, any exception from the handshake also stops the connection
        /// and leads to another attempt. A cancellation during Task.Delay throws out of the catch
        /// block and ends the loop with an exception.
        /// </summary>
        private async Task ConnectWithRetryAsync(HubConnection connection, CancellationToken cancellationToken)
        {
            // Keep trying to until we can start or the token is canceled.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await connection.StartAsync(cancellationToken);
                    _logger.LogInformation("Connected to SignalR Server!");
                    bool response = false;

                    var serverConfig = await _renbeLixDbBufferHelper.QueryWebServerConfig();
                    if (serverConfig == null || serverConfig.WebServerId == 0)
                    {
                        await NewRENBELIXServer();
                        break;
                    }
                    await Login(serverConfig.WebServerId, serverConfig.PublicKey, serverConfig.Secret);
                    break;
                }
                catch (Exception ex)
                {
                    _logger.LogError("Connection failed: " + ex.Message + ". Retrying in 10s...");
                    // HubConnection.StartAsync needs the Disconnected state, so the connection is
                    // stopped before the next attempt.
                    await connection.StopAsync();
                    await Task.Delay(10000, cancellationToken);
                }
            }
        }

        private async Task Connection_Closed(Exception? arg)
        {
            _logger.LogError(arg, "Lost connection to Web Server");
            _authorized = false;
        }

        /// <summary>
        /// A reconnect is a new connection, and the server keeps a login per connection: Reconnecting
        /// clears _authorized, so the handshake runs again here.
        /// </summary>
        private async Task Connection_Reconnected(string? arg)
        {
            _logger.LogInformation("Connection Reconnected");
            if (!_authorized)
            {
                var serverConfig = await _renbeLixDbBufferHelper.QueryWebServerConfig();
                if (serverConfig == null || serverConfig.WebServerId == 0)
                    await NewRENBELIXServer();
                else
                    await Login(serverConfig.WebServerId, serverConfig.PublicKey, serverConfig.Secret);
            }
        }

        private async Task Connection_Reconnecting(Exception? arg)
        {
            _logger.LogInformation(arg, "Connection Reconnecting");
            _authorized = false;
        }

        /// <summary>
        /// Asks the server to register this gateway by sending id 0 and the encoded public key. The
        /// bool result is ignored; the Authorize handler completes the registration if the server
        /// calls it.
        /// </summary>
        private async Task NewRENBELIXServer()
        {
            await Connection.InvokeAsync<bool>("NewRENBELIXServer", 0, _pkiCrypto.EncodePublicKey());
        }

        /// <summary>
        /// Does nothing, and leaves _authorized unchanged, unless the id is non-zero, both keys are
        /// non-empty and the connection is up. The proof sent is Encrypt(publicKey, secret). If the
        /// server rejects it, the gateway asks to register again under that id.
        /// </summary>
        private async Task Login(int id, string publicKey, string secret)
        {
            try
            {
                 _logger.LogInformation("Login request sent from RENBELIX" + id.ToString());
                if(id != 0 &&  !string.IsNullOrEmpty(publicKey) && !string.IsNullOrEmpty(secret))
                {
                    var hash = _pkiCrypto.Encrypt(publicKey, secret);
                    if (Connected)
                    {
                        _authorized = await Connection.InvokeAsync<bool>("Login",
                            id,
                            publicKey,
                            hash);

                        // Refused: asks again under its own id, so that the server can be reauthenticated.
                        if(!_authorized)
                            await Connection.InvokeAsync<bool>("NewRENBELIXServer", id, _pkiCrypto.EncodePublicKey());
                    }
                 }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Repeats Login from the stored link record; it does nothing when there is no record or
        /// its WebServerId is 0.
        /// </summary>
        public async Task Relogin()
        {
            var serverConfig = await _renbeLixDbBufferHelper.QueryWebServerConfig();
            if(serverConfig != null && serverConfig.WebServerId != 0)
                await Login(serverConfig.WebServerId, serverConfig.PublicKey, serverConfig.Secret);
        }
    }
    /// <summary>
    /// Delays grow with the retry count and include a random jitter; Random.Next(1, 60) adds 1 to
    /// 59 seconds. Retry 0 waits 11 to 69 s, retry 1 waits 61 to 119 s, and retry 2 and every later
    /// one waits 121 to 179 s. Because it never returns null, reconnection never gives up on its
    /// own.
    /// </summary>
    public class VaryingRetry : IRetryPolicy
    {
        private readonly Random _random = new Random();

        private readonly List<TimeSpan> _retryBase = new List<TimeSpan> {
        TimeSpan.FromSeconds(10),
        TimeSpan.FromSeconds(60),
        TimeSpan.FromSeconds(120),
    };

        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            var baseDelay = retryContext.PreviousRetryCount < _retryBase.Count
                ? _retryBase[(int)retryContext.PreviousRetryCount]
                : _retryBase.Last();
            var jitter = TimeSpan.FromSeconds(_random.Next(1, 60));

            return baseDelay + jitter;
        }
    }
    public static class WebServerSignalRExtensions
    {
        /// <summary>
        /// Each public instance method is registered under its name, and its parameter types tell
        /// SignalR how to deserialize the arguments in order. The invocation result is cast to
        /// Task, so any method the server calls this way must return a Task.
        /// </summary>
        public static void RegisterAlarmPanelMethods(this HubConnection hubConnection, object handler)
        {
            // Get all public methods
            var methods = handler.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (var method in methods)
            {
                var parameterTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();

                // Register the method as a callback for the SignalR hub
                hubConnection.On(method.Name, parameterTypes, args =>
                {
                    // Invoke the method dynamically
                    return (Task)method.Invoke(handler, args)!;
                });
            }
        }
    }
}
