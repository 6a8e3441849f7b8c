/*
 * Keeps one SignalR hub connection to the portal. StartAsync builds and starts it, logs in, and
 * then tells each feature module it is authorized. The connection's Closed and Reconnected events
 * update the shared _authorized flag, and on reconnect the client reloads credentials from the
 * keystore and logs in again. StopAsync stops the features, then the connection, and clears
 * Connection so a later StartAsync can build a new one. VaryingRetry sets reconnect delays.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian.API.SignalR;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using ProtectorNet.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Reflection;
using ProtectorNet.Licensing;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Obsidian
{
    public class ObsidianSignalRClientV2
    {
        private readonly ILogger<ObsidianSignalRClientV2> _logger;
        private readonly IVendorFeatures _vendorFeatures;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly LinkCredentialStore _linkKeystore;
        private readonly IEnumerable<IObsidianFeature> _features;
        private readonly ObsidianConfig _obsidianConfig;
        private readonly IServerIdentifier _serverIdentifier;
        private readonly ObsidianHTTPClient _httpClient;
        public HubConnection? Connection { get; protected set; }
        public bool Connected => Connection?.State == HubConnectionState.Connected;
        private bool _authorized = false;
        /// <summary>
        /// Needs a live connection as well as the flag, so a dropped link reads false before
        /// Connection_Closed clears the flag.
        /// </summary>
        public bool Authorized => Connected && _authorized;
        public ObsidianSignalRClientV2(ILogger<ObsidianSignalRClientV2> logger, IVendorFeatures vendorFeatures,
            IMultiTenantConfigurationManager multiTenantConfigManager, ObsidianHTTPClient httpService,
            ITenantDatabaseLocator dbLocator, LinkCredentialStore linkKeystore, IEnumerable<IObsidianFeature> features,
            ObsidianConfig obsidianConfig, IServerIdentifier serverIdentifier, ObsidianHTTPClient httpClient)
        {
            _logger                     = logger;
            _vendorFeatures             = vendorFeatures;
            _multiTenantConfigManager   = multiTenantConfigManager;
            _dbLocator                  = dbLocator;
            _obsidianConfig             = obsidianConfig;
            _serverIdentifier           = serverIdentifier;
            _httpClient                 = httpClient;
            _linkKeystore               = linkKeystore;
            // A null feature collection becomes an empty list, so the loops below need no null
            // check.
            _features = features ?? new List<IObsidianFeature>();
        }
        public async Task StartAsync(LinkCredentials credentials, CancellationToken cancellationToken)
        {
            // Returns without doing anything unless the vendor has the Online flag. A second
            // call while Connection exists is also ignored. If login fails, Connection stays set,
            // so only StopAsync lets a later call start over.
            if (!_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Online))
                return;

            if (Connection != null)
                return;

            // A non-empty OverridePortalAddress replaces the vendor's portal server, and the hub
            // path is appended to either one.
            var url = string.IsNullOrEmpty(_obsidianConfig.OverridePortalAddress) 
                ? _vendorFeatures.ObsidianPortalServer 
                : _obsidianConfig.OverridePortalAddress;

            this.Connection = new HubConnectionBuilder()
                .WithUrl(url + "/dealerPortalServer", e => {
                    e.AccessTokenProvider = _httpClient.GetAccessToken;

                    // Certificate callbacks are installed only for an override address, on both
                    // the WebSocket and HTTP transports. Each accepts the server certificate only
                    // when there are no SSL policy errors.
                    if (!string.IsNullOrEmpty(_obsidianConfig.OverridePortalAddress))
                    {
                        e.WebSocketConfiguration = (o) =>
                        {
                            o.RemoteCertificateValidationCallback = (sender, cert, chain, sslCertPolicy) => sslCertPolicy == SslPolicyErrors.None;
                        };

                        e.HttpMessageHandlerFactory = (message) =>
                        {
                            if (message is HttpClientHandler clientHandler)
                                clientHandler.ServerCertificateCustomValidationCallback =
                                    (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                            return message;
                        };
                    }
                })
                .ConfigureLogging(e => e.AddConsole())
                .WithAutomaticReconnect(new VaryingRetry())
                .Build();

            Connection.Closed += Connection_Closed;
            Connection.Reconnected += Connection_Reconnected;

            // Features receive this client before the hub connection starts, but OnAuthorized is
            // raised only after the server accepts the login.
            try
            {
                foreach (var feature in _features)
                    await feature.StartAsync(this, cancellationToken);

                await this.Connection.StartAsync(cancellationToken);
            }
            catch
            {
                await StopAsync(CancellationToken.None);
                throw;
            }
            // On a false login the connection stays open but _authorized stays false.
            if (!await LoginAsync(credentials))
            {
                _logger.LogError("Failed to login to SignalR connection");
                return;
            }
            _authorized = true;
            foreach (var feature in _features)
                await feature.OnAuthorized();

            _logger.LogInformation("Connected and authorized to Obsidian server");
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (_features != null) 
            {
                foreach (var feature in _features)
                    await feature.StopAsync(cancellationToken);
            }

            if(Connection != null)
            {
                await Connection?.StopAsync(cancellationToken)!;
                Connection = null;
                _authorized = false;
            }
        }

        /// <summary>
        /// Returns the first feature assignable to T in registration order, or default (null for
        /// reference types) when none matches.
        /// </summary>
        public T? GetFeature<T>()
        {
            foreach (var feature in _features)
                if(feature is T result)
                    return result;

            return default;
        }
        private async Task Connection_Closed(Exception? arg)
        {
            _logger.LogError(arg, "Lost connection to Obsidian Server");

            foreach (var feature in _features)
                await feature.OnDisconnection();

            _authorized = false;
        }
        private async Task Connection_Reconnected(string? arg)
        {
            // Credentials are reloaded rather than reusing those passed to StartAsync, so the
            // latest stored ones are used. If none are stored, the connection is stopped instead.
            var creds = await _linkKeystore.Load();
            if (creds == null)
            {
                _logger.LogError("Reconnected to Obsidian Server with no credentials, disconnecting.");
                await Connection!.StopAsync();
                return;
            }

            if (!await LoginAsync(creds))
            {
                _authorized = false;
                _logger.LogError("Failed to login to SignalR connection");
                return;
            }

            _authorized = true;
            foreach (var feature in _features)
                await feature.OnAuthorized();
        }
        private async Task<bool> LoginAsync(LinkCredentials credentials)
        {
            // Login is a hub invocation, so an open connection is required.
            if (!this.Connected)
                throw new InvalidOperationException("Cannot call LoginAsync unless Connected");

            // A fresh GUID salt per call makes the encrypted value differ on every login. The salt
            // travels in the same request.
            var salt = Guid.NewGuid().ToString();
            var identity = _serverIdentifier.GetIdentity();

            // Sends the linked server id, OEM partner, entry assembly version and the encrypted
            // "type:identifier" identity string. The server's bool reply is returned as is.
            return await Connection!.InvokeAsync<bool>("Login", new LoginRequest
            {
                LinkedServerId = credentials.LinkedServerId,
                OEM = _vendorFeatures.OEMPartner,
                Version = new AssemblyName(Assembly.GetEntryAssembly()!.FullName!).Version!.ToString(),
                Salt = salt,
                Hash = RijndaelEncrypter.Encrypt(Encoding.ASCII.GetBytes($"{identity.Type}:{identity.Identifier}"), "ENCRYPTION_PASSPHRASE_PLACEHOLDER", salt)
            });
        }
    }
    /// <summary>
    /// Never returns null, so automatic reconnect keeps trying indefinitely.
    /// </summary>
    public class VaryingRetry : IRetryPolicy
    {
        private readonly Random _random = new Random();
        private readonly List<TimeSpan> _retryBase = new List<TimeSpan>
        {
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(60)
        };

        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            // Attempts 0, 1 and 2 use 10, 30 and 60 seconds, and every later attempt reuses 60.
            // Random.Next(1, 60) adds 1 to 59 whole seconds, so the first retry waits 11 to 69
            // seconds and the fourth onward waits 61 to 119.
            var baseValue = retryContext.PreviousRetryCount < _retryBase.Count
                ? _retryBase[(int)retryContext.PreviousRetryCount]
                : _retryBase.Last();

            var vary = TimeSpan.FromSeconds(_random.Next(1, 60));

            return baseValue + vary;
        }
    }
}
