/*
 * Keeps one broker event source running for each enabled "Dorma" integration config of every
 * enabled tenant. ExecuteAsync first starts sessions for each tenant, then every 30 seconds
 * SyncSessionsAsync compares the tenant databases with the running sources and starts or stops
 * sessions to match. Every start goes through StartConfigSessionAsync, which builds the session,
 * attaches connect and disconnect handlers, and records the source in _activeSources under _lock.
 * Each incoming event must pass a gateway ownership check before a scoped router handles it. On
 * connect, status is requested for each gateway of the config; on disconnect, gateways the status
 * store shows online are marked offline.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationWorker.Hosting
{
    /// <summary>
    /// Acts as both the hosted worker and the ILocksetSessionManager, so outside callers and the
    /// sync loop share one source list and one lock.
    /// </summary>
    public sealed class LocksetIntegrationBootstrapper : BackgroundService, ILocksetSessionManager
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly IMultiTenantConfigurationManager _tenantMgr;
        private readonly IDormaEventSourceFactory _eventSourceFactory;
        private readonly ILogger<LocksetIntegrationBootstrapper> _logger;
        private readonly IEnumerable<IStatusRequester> _statusRequesters;
        private readonly ILocksetGatewayOwnership _ownership;
        private readonly LocksetIntegrationStatusStore _store;
        private readonly LocksetConfigJsonCrypto _crypto;

        /// <summary>
        /// Running event sources, read and changed only while holding _lock; slow work runs on a
        /// copied snapshot instead.
        /// </summary>
        private readonly List<IIntegrationEventSource> _activeSources = new();
        /// <summary>
        /// A one-slot semaphore guarding _activeSources; it can be held across awaits, as
        /// StopSessionAsync does while stopping sources.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);
        /// <summary>
        /// A 0 or 1 flag set with Interlocked in the watch loop, so a tick that finds a sync still
        /// running is skipped rather than overlapped.
        /// </summary>
        private int _syncRunning = 0;
        /// <summary>
        /// Used as a set of tenant ids that had an enabled config; the byte value is ignored.
        /// Entries are only ever added, so a tenant stays in later syncs even after all its configs
        /// are disabled.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _tenantsWithDormaConfig = new();

        public LocksetIntegrationBootstrapper(
            IServiceScopeFactory scopeFactory,
            IMultiTenantConfigurationManager tenantMgr,
            IDormaEventSourceFactory eventSourceFactory,
            ILogger<LocksetIntegrationBootstrapper> logger,
            LocksetConfigJsonCrypto crypto,
            IEnumerable<IStatusRequester> statusRequesters,
            ILocksetGatewayOwnership ownership,
            LocksetIntegrationStatusStore store)
        {
            _scopeFactory = scopeFactory;
            _tenantMgr = tenantMgr;
            _eventSourceFactory = eventSourceFactory;
            _logger = logger;
            _crypto = crypto;
            _statusRequesters = statusRequesters;
            _ownership = ownership;
            _store = store;
        }

        /// <summary>
        /// Starts sessions for each enabled tenant once, then loops until cancellation, syncing
        /// sessions on each 30-second tick.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken ct)
        {
            _logger.LogInformation("LocksetIntegrationBootstrapper started.");

            foreach (var tenant in _tenantMgr.GetEnabledTenants())
            {
                // Cancellation is checked between tenants; a tenant already being started finishes
                // first.
                if (ct.IsCancellationRequested) break;
                // A failure in one tenant is logged and the next tenant is still started.
                try
                {
                    await BootstrapTenantAsync(tenant.Id, ct);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Bootstrapper error. TenantId={TenantId}", tenant.Id);
                }
            }

            _logger.LogInformation(
                "LocksetIntegrationBootstrapper completed. Active MQTT: {Count}",
                _activeSources.Count);

            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // On shutdown the delay throws OperationCanceledException, which is caught
                    // below to leave the loop.
                    await Task.Delay(TimeSpan.FromSeconds(30), ct);

                    await _lock.WaitAsync(ct);
                    bool hasActive;
                    // Only the emptiness check runs under the lock; it is released before the
                    // sync, which takes the lock again itself.
                    try { hasActive = _activeSources.Any(); }
                    finally { _lock.Release(); }

                    // When no source runs and no tenant ever had a config, the tick ends without
                    // querying any database.
                    if (!hasActive && _tenantsWithDormaConfig.IsEmpty)
                        continue;

                    // CompareExchange sets the flag from 0 to 1 and returns the old value, so a
                    // nonzero result means another sync holds it.
                    if (Interlocked.CompareExchange(ref _syncRunning, 1, 0) != 0)
                    {
                        _logger.LogWarning("Lockset Integration - Previous sync still running, skipping this tick.");
                        continue;
                    }

                    // The finally resets the flag even if the sync throws, so later ticks are not
                    // skipped forever.
                    try { await SyncSessionsAsync(ct); }
                    finally { Interlocked.Exchange(ref _syncRunning, 0); }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // Only a cancellation of the service token ends the loop; any other
                    // cancellation falls to the general handler and the loop continues.
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is logged as a warning and the next tick runs normally.
                    _logger.LogWarning(ex, "Lockset Integration - Config watch loop error");
                }
            }
        }

        /// <summary>
        /// Loads every enabled config with key "Dorma" for one tenant and starts a session for
        /// each; the scope and database context are disposed when the method returns.
        /// </summary>
        private async Task BootstrapTenantAsync(Guid tenantId, CancellationToken ct)
        {
            using var scope = _scopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            var configs = await db.LocksetIntegrationConfigs
                .Where(c => c.IsEnabled && c.IntegrationKey == "Dorma")
                .ToListAsync(ct);

            if (!configs.Any())
            {
                _logger.LogDebug("Dorma config not found, skipping. TenantId={TenantId}", tenantId);
                return;
            }

            // The tenant is recorded only when at least one config exists, which brings it into
            // later syncs.
            _tenantsWithDormaConfig.TryAdd(tenantId, 0);

            foreach (var config in configs)
            {
                // Each config is handled on its own, so a bad config is logged and the others
                // still start.
                try
                {
                    // Stored JSON may be encrypted or plain; IsEncrypted decides whether it is
                    // decrypted before parsing.
                    var decryptedJson = _crypto.IsEncrypted(config.ConfigJson)
                        ? _crypto.Decrypt(config.ConfigJson)
                        : config.ConfigJson;

                    await StartConfigSessionAsync(tenantId, config.Id, decryptedJson, ct);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "MQTT initialization error. TenantId={TenantId} ConfigId={ConfigId}", tenantId, config.Id);
                }
            }
        }

        /// <summary>
        /// Checks that the config id is still enabled for the tenant before starting, but the
        /// session is built from the caller's configJson, not the stored JSON.
        /// </summary>
        public async Task StartTenantSessionAsync(Guid tenantId, int configId, string configJson, CancellationToken ct)
        {
            using var scope = _scopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            var config = await db.LocksetIntegrationConfigs
                .Where(c => c.IsEnabled && c.IntegrationKey == "Dorma" && c.Id == configId)
                .FirstOrDefaultAsync(ct);

            if (config == null)
            {
                _logger.LogWarning("SessionAsync: config not found. TenantId={Id}", tenantId);
                return;
            }

            // Records the tenant so the periodic sync keeps watching it.
            _tenantsWithDormaConfig.TryAdd(tenantId, 0);

            await _lock.WaitAsync(ct);
            bool running;
            try
            {
                running = _activeSources
                    .OfType<DormaEventSource>()
                    .Any(s => s.TenantId == tenantId && s.ConfigId == configId);
            }
            finally { _lock.Release(); }

            if (running)
            {
                _logger.LogInformation("Session already running, skipping. TenantId={TenantId} ConfigId={ConfigId}", tenantId, configId);
                return;
            }

            await StartConfigSessionAsync(tenantId, config.Id, configJson, ct);
        }

        /// <summary>
        /// Sends the request to the first requester whose key is "Dorma"; when none is registered,
        /// nothing is sent.
        /// </summary>
        public async Task RequestGatewayStatusAsync(Guid tenantId, int configId, string gatewayId, CancellationToken ct)
        {
            var requester = _statusRequesters
                .FirstOrDefault(r => r.IntegrationKey == IntegrationKey.From("Dorma"));
            if (requester is null) return;

            await requester.RequestGatewayStatusAsync(tenantId, configId, gatewayId, ct);
        }

        /// <summary>
        /// Parses the config, builds a DormaTenantSession, creates and starts the event source, and
        /// only then adds it to _activeSources.
        /// </summary>
        private async Task StartConfigSessionAsync(Guid tenantId, int configId, string configJson, CancellationToken ct)
        {
            // Empty or whitespace JSON ends here with a warning and no session is created.
            if (string.IsNullOrWhiteSpace(configJson))
            {
                _logger.LogWarning("ConfigJson is null or empty, skipping. TenantId={TenantId} ConfigId={ConfigId}", tenantId, configId);
                return;
            }

            // Web defaults read camelCase property names case-insensitively.
            var dormaConfig = System.Text.Json.JsonSerializer.Deserialize<DormaIntegrationConfig>(
                configJson, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));

            // If MqttHost is not defined, extract it from BaseUrl
            if (dormaConfig is not null &&
                string.IsNullOrWhiteSpace(dormaConfig.MqttHost) &&
                Uri.TryCreate(dormaConfig.BaseUrl, UriKind.Absolute, out var baseUri))
            {
                // For example, a BaseUrl with host h, port 8443 and a path gives MqttHost h; the
                // port and path are dropped and MqttPort keeps its parsed value.
                dormaConfig.MqttHost = baseUri.Host;
            }

            // A null parse result, or no host from either field, means no session is started.
            if (dormaConfig is null || string.IsNullOrWhiteSpace(dormaConfig.MqttHost))
            {
                _logger.LogWarning("MqttHost is empty, MQTT will not be started. TenantId={TenantId} ConfigId={ConfigId}", tenantId, configId);
                return;
            }

            _logger.LogWarning(
                "MQTT session config — Host={Host}:{Port} TLS={Tls} User={User} Tenant={TenantId} ConfigId={ConfigId}",
                dormaConfig.MqttHost,
                dormaConfig.MqttPort,
                dormaConfig.MqttUseTls,
                string.IsNullOrWhiteSpace(dormaConfig.MqttUsername) ? "(none)" : dormaConfig.MqttUsername,
                tenantId,
                configId);

            var session = new DormaTenantSession
            {
                TenantId = tenantId,
                ConfigId = configId,
                Config = dormaConfig
            };

            // The factory returns an IIntegrationEventSource; connect and disconnect handlers are
            // attached only when it is a DormaEventSource.
            var source = _eventSourceFactory.Create(session);

            if (source is DormaEventSource dormaSource)
            {
                dormaSource.Connected += OnSessionConnected;
                dormaSource.Disconnected += OnSessionDisconnected;
            }

            // The callback runs once per raw event and uses the token StartAsync hands it, not ct.
            await source.StartAsync(async (raw, innerCt) =>
            {
                // Events from gateways that this tenant and config do not own are dropped before
                // any routing.
                if (!await _ownership.IsGatewayOwnedAsync(tenantId, configId, raw.GatewayExternalId, innerCt)
                        .ConfigureAwait(false))
                {
                    _logger.LogDebug("Dropping non-owned gateway event. Tenant={TenantId} Config={ConfigId} Gateway={Gateway} Topic={Topic}", tenantId, configId, raw.GatewayExternalId, raw.Topic);
                    return;
                }

                _logger.LogDebug("Processing MQTT event. Tenant={TenantId} Config={ConfigId} Topic={Topic} Payload={Payload}", tenantId, configId, raw.Topic, raw.PayloadJson);

                // A new scope per event gives each router call its own scoped services, which are
                // disposed after routing.
                using var innerScope = _scopeFactory.CreateScope();
                var router = innerScope.ServiceProvider
                    .GetRequiredService<IIntegrationEventRouter>();

                await router.RouteAsync(raw, innerCt).ConfigureAwait(false);
            }, ct).ConfigureAwait(false);

            // The source is added only after StartAsync returns; if StartAsync throws, the source
            // is never tracked.
            await _lock.WaitAsync(ct);
            try { _activeSources.Add(source); }
            finally { _lock.Release(); }

            _logger.LogInformation("Dorma MQTT initialized. TenantId={TenantId} ConfigId={ConfigId} Host={Host}:{Port}",
                tenantId, configId, dormaConfig.MqttHost, dormaConfig.MqttPort);
        }

        /// <summary>
        /// Lets the base class cancel ExecuteAsync first, then stops every tracked source, logging
        /// each failure and moving on.
        /// </summary>
        public override async Task StopAsync(CancellationToken ct)
        {
            await base.StopAsync(ct);

            await _lock.WaitAsync(ct);
            List<IIntegrationEventSource> toStop;
            try { toStop = _activeSources.ToList(); }
            finally { _lock.Release(); }

            foreach (var src in toStop)
            {
                try { await src.StopAsync(ct); }
                catch (Exception ex)
                { _logger.LogWarning(ex, "Error while stopping MQTT."); }
            }
        }

        // ILocksetSessionManager
        public async Task StartSessionAsync(Guid tenantId, int configId, string configJson, CancellationToken ct)
        {
            // Delegates to StartTenantSessionAsync, so the config is checked in the database
            // before starting.
            await StartTenantSessionAsync(tenantId, configId, configJson, ct);
        }

        /// <summary>
        /// Stops and removes every DormaEventSource that matches the tenant and config, holding
        /// _lock for the whole time so the list cannot change during the stops.
        /// </summary>
        public async Task StopSessionAsync(Guid tenantId, int configId, CancellationToken ct)
        {
            await _lock.WaitAsync(ct);
            try
            {
                // ToList copies the matches, so removing items from _activeSources inside the loop
                // does not break the enumeration.
                var toStop = _activeSources
                    .OfType<DormaEventSource>()
                    .Where(s => s.TenantId == tenantId && s.ConfigId == configId)
                    .ToList();

                foreach (var src in toStop)
                {
                    try
                    {
                        await src.StopAsync(ct);
                        // A source is removed only after it stops successfully; one whose stop
                        // throws stays in the list.
                        _activeSources.Remove(src);
                        _logger.LogInformation("MQTT session stopped. TenantId={TenantId} ConfigId={ConfigId}", tenantId, configId);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Could not stop MQTT session. TenantId={TenantId} ConfigId={ConfigId}", tenantId, configId);
                    }
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        // Broker connected: enqueue a status query for every known gateway
        // so the persisted store picks up the current state after a disconnect.
        private void OnSessionConnected(Guid tenantId, int configId) => _ = Task.Run(async () =>
        {
            // Runs on the thread pool so the event raiser is not blocked; nothing awaits this
            // task, so all errors are caught inside. CancellationToken.None is used because no
            // token is available here.
            try
            {
                var requester = _statusRequesters
                    .FirstOrDefault(r => r.IntegrationKey == ProtectorNet.Lockset.Abstract.IntegrationKey.From("Dorma"));
                if (requester is null) return;

                var gatewayIds = await LoadGatewayExternalIdsAsync(tenantId, configId, CancellationToken.None);
                foreach (var gatewayId in gatewayIds)
                {
                    // A failed request for one gateway is logged and the remaining gateways are
                    // still queried.
                    try
                    {
                        await requester.RequestGatewayStatusAsync(tenantId, configId, gatewayId, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogInformation(ex, "Gateway status request on connect failed. TenantId={T} ConfigId={C} Gateway={G}", tenantId, configId, gatewayId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Gateway status refresh on connect failed. TenantId={T} ConfigId={C}", tenantId, configId);
            }
        });

        // Broker unreachable: the site is down — every gateway under this config is offline,
        // regardless of its last known state. Status state is owned by the backend store.
        private void OnSessionDisconnected(Guid tenantId, int configId) => _ = Task.Run(async () =>
        {
            // Runs like the connect handler: on the thread pool, without a token, with every error
            // caught inside.
            try
            {
                var provider = ProtectorNet.Lockset.Abstract.IntegrationKey.From("Dorma");
                var gatewayIds = await LoadGatewayExternalIdsAsync(tenantId, configId, CancellationToken.None);

                var marked = 0;
                foreach (var gatewayId in gatewayIds)
                {
                    // Looks up the store by the normalized id; gateways with no snapshot or
                    // already offline are left alone and not counted.
                    var snap = _store.GetGateway(tenantId, provider, gatewayId);
                    if (snap is null || !snap.IsOnline) continue;

                    // The with expression copies the snapshot record, changing only IsOnline and
                    // Summary, and the copy is written back to the store.
                    _store.UpsertGateway(snap with
                    {
                        IsOnline = false,
                        Summary = "Site unreachable — MQTT session down"
                    });
                    marked++;
                }

                // Nothing is logged when no gateway changed, for example on a second disconnect
                // after the first already marked every gateway offline.
                if (marked > 0)
                    _logger.LogWarning("MQTT session down — {Count} gateway(s) marked offline. TenantId={T} ConfigId={C}", marked, tenantId, configId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Marking gateways offline on disconnect failed. TenantId={T} ConfigId={C}", tenantId, configId);
            }
        });

        /// <summary>
        /// Returns the external ids of non-deleted gateways under the config that have one, trimmed
        /// and upper-cased; for example " gw-01 " becomes "GW-01".
        /// </summary>
        private async Task<List<string>> LoadGatewayExternalIdsAsync(Guid tenantId, int configId, CancellationToken ct)
        {
            using var scope = _scopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider
                .GetRequiredService<ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            var ids = await db.LocksetIntegrationGateways
                .Where(g => g.IntegrationConfigId == configId && g.ExternalDeviceId != null && g.DeletedOn == null)
                .Select(g => g.ExternalDeviceId!)
                .ToListAsync(ct);

            return ids.Select(id => id.Trim().ToUpperInvariant()).ToList();
        }

        /// <summary>
        /// Matches running sessions to the database for each tenant that has a recorded config or a
        /// running source.
        /// </summary>
        private async Task SyncSessionsAsync(CancellationToken ct)
        {
            await _lock.WaitAsync(ct);
            List<DormaEventSource> snapshot;
            // Works from a snapshot so the lock is not held during queries; holding it here would
            // also block StopSessionAsync, which waits on the same non-reentrant semaphore.
            try { snapshot = _activeSources.OfType<DormaEventSource>().ToList(); }
            finally { _lock.Release(); }

            // The union adds tenants that have a running source but were never recorded; recorded
            // {A} plus sources for A and B gives {A, B}.
            var tenantsToSync = _tenantsWithDormaConfig.Keys
                .Union(snapshot.Select(s => s.TenantId))
                .ToHashSet();

            // Tenants no longer enabled in the tenant manager are skipped, so their sessions are
            // neither started nor stopped here.
            foreach (var tenant in _tenantMgr.GetEnabledTenants().Where(t => tenantsToSync.Contains(t.Id)))
            {
                if (ct.IsCancellationRequested) break;

                try
                {
                    using var scope = _scopeFactory.CreateScope();
                    using var db = await GetDb(scope, tenant.Id, ct);

                    var enabledConfigs = await db.LocksetIntegrationConfigs
                        .Where(c => c.IsEnabled && c.IntegrationKey == "Dorma")
                        .ToListAsync(ct);

                    var activeForTenant = snapshot.Where(s => s.TenantId == tenant.Id).ToList();

                    foreach (var src in activeForTenant)
                    {
                        // A source whose config id is missing from the enabled list is stopped;
                        // with configs 3 and 5 running and only 5 enabled, 3 is stopped.
                        if (enabledConfigs.All(c => c.Id != src.ConfigId))
                        {
                            _logger.LogInformation("Lockset Integration - Config disabled, stopping MQTT session. TenantId={TenantId} ConfigId={ConfigId}", src.TenantId, src.ConfigId);
                            await StopSessionAsync(src.TenantId, src.ConfigId, ct);
                        }
                        else
                        {
                            _logger.LogDebug("Lockset Integration - Session active. TenantId={TenantId} ConfigId={ConfigId}", src.TenantId, src.ConfigId);
                        }
                    }

                    foreach (var config in enabledConfigs)
                    {
                        // An enabled config with no running source is started; with 5 and 7
                        // enabled and only 5 running, 7 is started.
                        if (activeForTenant.All(s => s.ConfigId != config.Id))
                        {
                            _logger.LogInformation("Lockset Integration - Config enabled, starting MQTT session. TenantId={TenantId} ConfigId={ConfigId}", tenant.Id, config.Id);
                            var decryptedJson = _crypto.IsEncrypted(config.ConfigJson)
                                ? _crypto.Decrypt(config.ConfigJson)
                                : config.ConfigJson;
                            await StartConfigSessionAsync(tenant.Id, config.Id, decryptedJson, ct);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error for one tenant is logged and the loop continues with the next
                    // tenant.
                    _logger.LogWarning(ex, "Lockset Integration - Session sync error. TenantId={TenantId}", tenant.Id);
                }
            }
        }

        /// <summary>
        /// Resolves the locator from the given scope and returns the tenant's context, which the
        /// caller disposes; the token is not passed to LocateDatabase.
        /// </summary>
        private static async Task<MainDatabaseContext> GetDb(IServiceScope scope, Guid tenantId, CancellationToken ct)
        {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator>();
            return await dbLocator.LocateDatabase(tenantId);
        }
    }
}
