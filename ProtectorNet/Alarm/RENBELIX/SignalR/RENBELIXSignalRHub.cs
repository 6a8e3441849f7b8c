/*
 * A SignalR hub that a RENBELIX bridge server calls. It first registers or matches the bridge by
 * public key and logs it in. It then takes panel, partition and zone events from the bridge and
 * sends them on in one of several ways: pushed to browser groups on the notification hub, handed
 * to the linking manager, written to the status tracker, or turned into notifications. Session
 * state lives in the session store, keyed by the SignalR connection id. Most methods begin with
 * IsAuthorized, so NewRENBELIXServer and Login must succeed on a connection before its events are
 * accepted. Handlers that take an event id call SendACK only after their work succeeds, so an
 * event that fails and is logged is never acknowledged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Crypto.Parameters;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Alarm.RENBELIX.SignalR;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.CommServer.Commands;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.RealTime;
using ProtectorNet.Security;
using ProtectorNet.StatusManager.Abstract;
using System.Text.Json;
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs;
using ProtectorNet.ACE.Server;
using ProtectorNet.NCE;
using ProtectorNet.Health.Abstract;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Alarm.RENBELIX.SignalR
{
    /// <summary>
    /// Supports RENBELIX server
    /// Task = Async
    /// void = Sync
    /// Must only supports the return type Task or Void, IAsyncEnumerable<T> and IObservable<T>
    /// </summary>
    public class RENBELIXSignalRHub : RENBELIXSignalRHubBase
    {
        public const int API_VERSION = 1;

        /// <summary>
        /// Parses incoming public keys to check them, supplies this server's encoded public key,
        /// and encrypts a bridge's secret under that bridge's own key when it is authorized.
        /// </summary>
        private readonly PKICrypto _pkiCrypto;
        /// <summary>
        /// Shared live status store, keyed by tenant, category and id, that the Update*Status
        /// methods read and write.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        private readonly ITimeProvider _timeProvider;        
        /// <summary>
        /// Receives panel, partition and zone triggers so that linked actions can run.
        /// </summary>
        private readonly ILinkingManager _linkingManager;
        /// <summary>
        /// Finds the live session of a connected hardware panel by tenant and MAC address, so that
        /// TriggerAlarmPartition can send it commands.
        /// </summary>
        private readonly IPanelStateManager _panelStateManager;
        private readonly IDeviceFeatureCache _featureCache;
        /// <summary>
        /// Does the database work for the bridge: syncing panels, looking up zones and partitions,
        /// and sending acknowledgements.
        /// </summary>
        private readonly RENBELIXDataManager _renbelixDataManager;


        /// <summary>
        /// Dependencies shared with the base hub go to the base constructor; those that only this
        /// class uses are kept in fields.
        /// </summary>
        public RENBELIXSignalRHub(ILogger<RENBELIXSignalRHub> logger,
            IDSCSessionStore sessionStore,
            IServiceScopeFactory serviceScopeFactory,
            ITenantDatabaseLocator tenantDatabaseLocator,
            IHttpContextAccessor httpContextAccessor,
            IMultiTenantConfigurationManager mtfConfig,
            IHubContext<NotificationHub> hubContext,
            PKICrypto pkiCrypto,
            RENBELIXDataManager renbelixDataManager,
            IStatusTracker statusTracker,
            ITimeProvider timeProvider,
            ILicenseDirector licenseDirector,
            IPathLocator pathLocator,
            IPanelStateManager panelStateManager,
            ILinkingManager linkingManager,
            INotificationProcessor notificationProcessor,
            IDeviceFeatureCache featureCache)
            : base(logger,
                   sessionStore,
                   serviceScopeFactory,
                   tenantDatabaseLocator,
                   httpContextAccessor,
                   mtfConfig,
                   hubContext,
                   notificationProcessor)
        {
            _pkiCrypto = pkiCrypto;
            _statusTracker = statusTracker;
            _timeProvider = timeProvider;            
            _panelStateManager = panelStateManager;
            _linkingManager = linkingManager;
            _featureCache = featureCache;

            _renbelixDataManager = renbelixDataManager;

        }
        
        /// <summary>
        /// Handles a bridge's first contact. The result is true when the bridge is authorized at
        /// once, or when it is recorded as a pending unknown server. The result is false when there
        /// is no session, the session is already authorized, the key is bad, the database is
        /// missing, the time zone cannot be found, or an exception occurs.
        /// </summary>
        public async Task<bool> NewRENBELIXServer(int id, string publicKey)
        {
            try
            {
                _logger.LogInformation($"New RENBELIX Server Connection request {id} with publicKey{publicKey}");
                // Runs only for connections that have a session but are not yet authorized, so an
                // authorized bridge cannot register again on the same connection.
                if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session) || session.Authorized)
                {
                    _logger.LogInformation($"Session with connectionId {Context.ConnectionId} Not Found");
                    return false;
                }

                using var db = await GetDb();
                if (db == null)
                    return false;

                // The parsed key is thrown away; parsing only checks the key before anything is
                // written to the database.
                try
                {
                    var key = _pkiCrypto.ParsePublicKey(publicKey);
                    if (key == null)
                        return false;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Failed to parse recording server public key: {ex}", ex.Message);
                    return false;
                }

                // A registered server with the same key that has never logged in (LastLogin is
                // null) is authorized at once. Its secret is encrypted under its own public key,
                // so only the holder of the matching private key can read it.
                var exisistingRENBELIXServer = await db.RENBELIXAlarmServers.FilterSoftDeleted().Where(e => e.PublicKey == publicKey && e.LastLogin == null).FirstOrDefaultAsync();
                if (exisistingRENBELIXServer != null)
                {
                    await session.Connection.Authorize(exisistingRENBELIXServer.Id, _pkiCrypto.EncodePublicKey(), _pkiCrypto.Encrypt(exisistingRENBELIXServer.PublicKey, exisistingRENBELIXServer.Secret));
                    return true;
                }
                
                // Unknown servers are matched on the key alone. An existing row skips the creation
                // branch and only has its IP address and timestamp refreshed below.
                var unknownServer = await db.UnknownAlarmServers.FirstOrDefaultAsync(e => e.PublicKey == publicKey);
                if (unknownServer == null)
                {
                    // Panels with no alarm server assigned. The query is deferred, so Count,
                    // FirstOrDefault and the foreach below each run it against the database again.
                    var alarmPanels = db.AlarmPanels.FilterSoftDeleted().Include(e => e.AlarmServer).Include(e => e.Site).Where(e => e.AlarmServer == null || e.AlarmServerId == null);

                    var renbelixServer = db.RENBELIXAlarmServers.FilterSoftDeleted().Where(e => e.PublicKey == publicKey);

                    if(alarmPanels.Count() > 0 && renbelixServer.Count() == 0)
                    {
                        // The time zone comes from the site of whichever unassigned panel the
                        // database returns first, because the query has no ordering.
                        var record = new RENBELIXAlarmServer
                        {
                            Name = "Default RENBELIX Server",
                            TimeZone = alarmPanels.FirstOrDefault().Site.TimeZone,
                            PublicKey = publicKey,
                            LastConnection = DateTime.UtcNow,
                            LastConnectionIP = _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.MapToIPv4().ToString(),
                            LastUpdated = DateTime.UtcNow,
                            Secret = Guid.NewGuid().ToString(),
                            AlarmType = AlarmPanelType.RENBELIX
                        };

                        // The name must resolve as a standard time zone name. If it does not, the
                        // call returns false before the record is added, so nothing is saved.
                        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(alarmPanels.FirstOrDefault().Site.TimeZone);
                        if (tzInfo == null)
                            return false;

                        // The first save gives record.Id a value, which the panel foreign keys
                        // below need.
                        db.RENBELIXAlarmServers.Add(record);
                        await db.SaveChangesAsync();

                        // Enumerating runs the unassigned-panel query again. The panels it returns
                        // are tracked, so setting AlarmServerId on them is written by the second
                        // save.
                        foreach (var alarmPanel in alarmPanels)
                        {
                            alarmPanel.AlarmServerId = record.Id;
                        }
                        await db.SaveChangesAsync();

                        await session.Connection.Authorize(record.Id, _pkiCrypto.EncodePublicKey(), _pkiCrypto.Encrypt(record.PublicKey, record.Secret));
                        return true;
                    }
                    

                    var secret = _pkiCrypto.Encrypt(publicKey, Guid.NewGuid().ToString());
                    // New pending record that stores the id the bridge sent. The bridge stays
                    // unauthorized until it is handled elsewhere.
                    unknownServer = new UnknownAlarmServer
                    {
                        PublicKey = publicKey,
                        CreatedOn = DateTime.UtcNow,
                        ExistingId = id
                    };
                    db.UnknownAlarmServers.Add(unknownServer);
                }



                // The session keeps the key but stays unauthorized, so IsAuthorized still fails
                // for this connection even though the method returns true.
                session.PublicKey = publicKey;
                unknownServer.IpAddress = _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.MapToIPv4().ToString();
                if (unknownServer.IpAddress == "0.0.0.1")
                    unknownServer.IpAddress = "127.0.0.1";
                unknownServer.LastUpdated = DateTime.UtcNow;
                // Saves either the newly added unknown server or the refreshed existing one.
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged by message only and reported to the bridge as false.
                _logger.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks the id and hash through the session and normalises the loopback address the same
        /// way as NewRENBELIXServer. On success, browsers in the tenant-wide group and in the
        /// tenant-and-customer group are told the server's id.
        /// </summary>
        public async Task<bool> Login(int id, string publicKey, string hash)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session))
                return false;

            string ipAddress = _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.MapToIPv4().ToString();
            if (ipAddress == "0.0.0.1")
                ipAddress = "127.0.0.1";
            var result = await session.Login(id, hash, ipAddress);
            // Any result other than Success is logged with the id, IP address and result, and the
            // caller gets false.
            if (result != RENBELIXLoginResult.Success)
            {
                _logger.LogWarning("RENBELIX Server failed to login with Id {0} from IP {1} result {2}", id, ipAddress, result);
                return false;
            }

            var clientProxy = _notificationHub
                .Clients
                .Groups(new List<string>
                {
                    $"tenant::{session.TenantId}",
                    $"tenant::{session.TenantId}::customer::{session.CustomerId}"
                });
            await clientProxy.SendAsync("renbelix-server-connected", session.RENBELIXServerId);
            return true;
        }

        /// <summary>
        /// Returns the panel matching the integration id as serialized DSCAPPanel JSON. It returns
        /// "Login Failed" when the connection is unauthorized, and an empty string when the
        /// database is missing, no panel matches, or an error occurs.
        /// </summary>
        public async Task<string> GetAlarmPanel(string integrationId)
        {
            try
            {
                if (!IsAuthorized())
                    return "Login Failed";

                using var db = await GetDb();
                if (db == null)
                    return "";
                // Site is included because the partition, customer and time zone in the result
                // come from it. When several rows share the integration id, the first non-deleted
                // one the database returns is used.
                var alarmPanel = db
                    .RENBELIXAlarmPanels
                    .FilterSoftDeleted()
                    .Include(e => e.Site)
                    .Where(e => e.IntegrationId == integrationId)
                    .FirstOrDefault();


                if (alarmPanel != null)
                    return JsonSerializer.Serialize(new DSCAPPanel(
                        alarmPanel.Id,
                        alarmPanel.IntegrationId,
                        alarmPanel.Name,
                        alarmPanel.Site.PartitionId,
                        alarmPanel.Site.CustomerId,
                        alarmPanel.Site.TimeZone,
                        alarmPanel.IntegrationAccessCode,
                        alarmPanel.InstallerCode,
                        alarmPanel.MasterCode));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
            return "";
        }

        // Call SendACK when done
        public async Task PanelConnected(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId)
        {
            // The tenant is the one this bridge connected under, not the one it sends.
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return;

                // Group names take the form tenant::{tenantId}::partition::{partitionId} and
                // tenant::{tenantId}::customer::{customerId}; browser clients must join the same
                // names to receive the event. Example: tenant T and partition 4 give
                // "tenant::T::partition::4".
                var tenantPrefix = $"tenant::{tenantId}::";
                var clientProxy = _notificationHub.Clients.Groups(new List<string> { $"{tenantPrefix}partition::{partitionId}", $"{tenantPrefix}customer::{customerId}" });
                await clientProxy.SendAsync("alarm-connected", integrationId, alarmPanelId);
                // Acknowledged only after the broadcast is sent, so a failed send leaves the event
                // unacknowledged.
                await SendACK(integrationId, eventId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }

        //Call SendACK when done
        public async Task PanelDisconnected(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, int customerId, string integrationId)
        {
            // Same broadcast as PanelConnected, but with no catch, so a failure here comes back to
            // the calling bridge as a hub error.
            if (!IsAuthorized())
                return;
            tenantId = GetTenantId();
            var tenantPrefix = $"tenant::{tenantId}::";
            var clientProxy = _notificationHub.Clients.Groups(new List<string> { $"{tenantPrefix}partition::{partitionId}", $"{tenantPrefix}customer::{customerId}" });
            await clientProxy.SendAsync("alarm-disconnected", integrationId, alarmPanelId);
            await SendACK(integrationId, eventId);
        }

        /// <summary>
        /// Sends keypad text only to the virtual keypad group for that panel. There is no event id
        /// and no acknowledgement, and the tenant argument is replaced with the connection's
        /// tenant.
        /// </summary>
        public async Task UpdateKeypadText(Guid tenantId, int alarmPanelId, string keypadText)
        {
            if (!IsAuthorized())
                return;
            tenantId = GetTenantId();
            var tenantPrefix = $"tenant::{tenantId}::";
            var clientProxy = _notificationHub.Clients.Groups(new List<string> { $"{tenantPrefix}virtualKeypad::{alarmPanelId}" });
            await clientProxy.SendAsync("keypad-displaying", keypadText, alarmPanelId);
        }


        //Call SendACK when done
        public async Task TriggerAlarmPanel(Guid eventId, Guid tenantId, int alarmPanelId, string integrationId, AlarmPanelTriggers message)
        {
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return;

                using var db = await GetDb();
                if (db == null)
                    return;

                // The panel is looked up by database id among non-deleted panels. Site is loaded
                // because the customer and partition passed on come from it. An unknown id returns
                // without an acknowledgement.
                var alarmPanel = await db.AlarmPanels.FilterSoftDeleted()
                    .Include(e => e.Site)
                    .Where(e => e.Id == alarmPanelId)
                    .FirstOrDefaultAsync();

                if (alarmPanel == null)
                    return;

                await _linkingManager.TriggerAlarmPanel(tenantId, alarmPanel.Site.CustomerId, alarmPanel.Site.PartitionId, alarmPanel.Site, alarmPanel, message);
                await SendACK(integrationId, eventId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }

        //Call SendACK when done
        public async Task TriggerAlarmPartition(Guid eventId, Guid tenantId, int alarmPanelId, string integrationId, PartitionTrigger partitionTrigger)
        {
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return;

                // A null trigger is dropped without an acknowledgement.
                if(partitionTrigger == null)
                    return;

                using var db = await GetDb();
                if (db == null)
                    return;

                // The partition is matched by the bridge's SystemIndex within the panel. Its doors
                // and their hardware panels are loaded so that the door commands below can be
                // built.
                var alarmPartition = await db.AlarmPartitions.FilterSoftDeleted()
                    .Include(e => e.AlarmPanel).ThenInclude(e => e.Site)
                    .Include(e => e.Doors).ThenInclude(e => e.ParentPanel)
                    .Where(e => e.SystemIndex == partitionTrigger.AlarmPartitionIndex && e.AlarmPanelId == alarmPanelId)
                    .FirstOrDefaultAsync();

                if (alarmPartition == null)
                    return;

                var site = alarmPartition.AlarmPanel.Site;
                // Linked actions run before any hardware commands are sent.
                await _linkingManager.TriggerAlarmPartition(tenantId, site.CustomerId, site.PartitionId, site, alarmPartition, partitionTrigger.TriggerType, partitionTrigger.AlarmTypes, partitionTrigger.User);

                // Groups the partition's doors by the hardware panel that owns them, so that each
                // panel gets a single command.
                Dictionary<HardwarePanel, List<DoorBase>> panelMapping = alarmPartition.Doors.GroupBy(d => d.ParentPanel).ToDictionary(e => e.Key, e => e.ToList());
                foreach (var panelGroup in panelMapping)
                {
                    // Engage-Gateway panels receive no command.
                    if (panelGroup.Key.PanelModel == "Engage-Gateway")
                        continue;

                    // A hardware panel that is not currently connected is skipped; its doors get
                    // no command.
                    var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, panelGroup.Key.PanelMacAddress);
                    if (panel == null)
                    {
                        continue;
                    }
                    // Every trigger type except Disarm counts as arming.
                    bool panelARM = partitionTrigger.TriggerType != AlarmPartitionTriggers.Disarm;
                    int doorFlagVal = 0;
                    foreach (var door in panelGroup.Value)
                    {
                        if (door.DoorType != DoorType.Managed)
                            continue;

                        // Builds a bit mask of managed doors from their panel index. Example:
                        // doors at index 0 and 3 give 1 + 8 = 9. A managed door with no index
                        // throws here, which lands in the catch and skips the acknowledgement.
                        doorFlagVal += (1 << door.IndexOnPanel.Value);
                    }



                    // One IxroViamand per hardware panel, carrying the panel id, the arm flag and
                    // the door mask.
                    await panel.Send(new IxroViamand((uint)panelGroup.Key.Id, panelARM, (DoorFlag)doorFlagVal));

                }
                await SendACK(integrationId, eventId);
            }
            catch (Exception ex)
            {
                // Logs the exception with the message, and then the stack trace as a separate
                // entry.
                _logger.LogError(ex, "Failed to trigger Alarm Partition {Message}", ex.Message);
                _logger.LogError(ex.StackTrace);
            }
        }


        //Call SendACK when done
        public async Task TriggerAlarmZone(Guid eventId, Guid tenantId, int alarmPanelId, string integrationId, TriggerZone message)
        {
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return;

                if (message == null)
                    return;

                using var db = await GetDb();
                if (db == null)
                    return;

                // The zone is matched by the bridge's zone index within the panel. The panel and
                // site are loaded for the customer and partition passed to the linking manager.
                var alarmZone = await db.AlarmZones.FilterSoftDeleted()
                    .Include(e => e.AlarmPanel).ThenInclude(e => e.Site)
                    .Where(e => e.SystemIndex == message.ZoneIndex && e.AlarmPanelId == alarmPanelId)
                    .FirstOrDefaultAsync();

                if (alarmZone == null)
                    return;

                // Passes on the zone status and its sources from the message as they were
                // received.
                await _linkingManager.TriggerAlarmZone(tenantId, alarmZone.AlarmPanel.Site.CustomerId, alarmZone.AlarmPanel.Site.PartitionId, alarmZone.AlarmPanel.Site, alarmZone, message.Status, message.Sources);
                await SendACK(integrationId, eventId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }


        public async Task UpdatePanelStatus(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, string integrationId, Dictionary<string, string> message)
        {
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return;

                // A null or empty status map is dropped without an acknowledgement.
                if (message == null || message.Count == 0)
                    return;

                // When the tracker has no panel entity for this tenant and panel, the factory
                // builds one from the call's arguments. The same construction is repeated in the
                // other status methods.
                var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, (e) => new AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.RENBELIX.ToString(), _timeProvider, _featureCache));

                // Each key/value pair is applied as a separate state update on the panel entity.
                foreach (var stat in message)
                    status.UpdateState(stat.Key, stat.Value);

                await SendACK(integrationId, eventId);

            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }


        /// <summary>
        /// Returns true when at least one state value on the partition reported a change. The
        /// acknowledgement is sent whether or not anything changed.
        /// </summary>
        public async Task<bool> UpdatePartitionStatus(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, string integrationId, PartitionState message)
        {
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return false;

                if (message == null)
                    return false;

                var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, (e) => new AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.RENBELIX.ToString(), _timeProvider, _featureCache));
                var didUpdate = false;
                // The partition status is a child of the panel entity, keyed by the bridge's
                // partition index.
                var partitionStatus = status.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmPartition, (int)message.PartitionIndex, AlarmPanelType.RENBELIX.ToString());
                foreach (var stat in message.States)
                    if (partitionStatus.UpdateState(stat.Key, stat.Value))
                        didUpdate = true;

                await SendACK(integrationId, eventId);

                return didUpdate;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return false;
            }
        }

        //Call SendACK when done
        public async Task UpdateZoneStatus(Guid eventId, Guid tenantId, int alarmPanelId, int partitionId, string integrationId, PartitionState message)
        {
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return;

                if (message == null)
                    return;

                var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, (e) => new AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.RENBELIX.ToString(), _timeProvider, _featureCache));
                // A second tracker entry in the AlarmPartition category, keyed by the panel id,
                // built with the same constructor as the panel entity.
                var partitionStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPartition, alarmPanelId, (e) => new AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.RENBELIX.ToString(), _timeProvider, _featureCache));
                
                // The zone child is keyed by message.PartitionIndex, because the zone update
                // arrives as a PartitionState.
                var zoneStatus = status.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmZone, (int)message.PartitionIndex, AlarmPanelType.RENBELIX.ToString());
                var partitionSt = partitionStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmPartition, (int)message.PartitionIndex, AlarmPanelType.RENBELIX.ToString());

                foreach (var stat in message.States)
                {
                    zoneStatus.UpdateState(stat.Key, stat.Value);
                    // Only an enabled bypass is copied to the partition as "Bypassed" with value
                    // "true"; other values of BypassEnable update only the zone.
                    if (stat.Key == "BypassEnable" && stat.Value == "true")
                        partitionSt.UpdateState("Bypassed", stat.Value);
                }

                await SendACK(integrationId, eventId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }

        //Call SendACK when done
        public async Task SyncPanel(Guid eventId, string integrationId, RENBELIXSyncPanel syncPanel)
        {
            // The database is opened before the authorization check and outside the try, and the
            // using statement disposes it when the method ends.
            using var _context = await GetDb();
            try
            {
                if (!IsAuthorized())
                    return;

                // The data manager receives the bridge's partition list for this integration id.
                await _renbelixDataManager.SyncPanelAsync(_context, integrationId, syncPanel.Partitions);

                await SendACK(integrationId, eventId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }

        //Call SendACK when done
        public async Task ProcessEvent(Guid eventId, Guid tenantId, int hcPartitionId, int customerId, string integrationId, AlarmEvent message)
        {
            tenantId = GetTenantId();
            try
            {
                if (!IsAuthorized())
                    return;

                if (message == null)
                    return;

                using var db = await GetDb();
                // The bridge's zone or partition index is replaced with the database id before the
                // notification is built. A zone takes priority, so when both are present the
                // partition id is left as it was sent.
                if (message.AlarmZoneId != null)
                {
                    IAlarmZone zone = await _renbelixDataManager.GetAlarmZoneAsync(db, message.AlarmPanelId, message.AlarmZoneId.Value, false);
                    message.AlarmZoneId = zone.Id;
                }
                else if (message.AlarmPartitionId != null)
                {
                    IAlarmPartition zone = await _renbelixDataManager.GetAlarmPartitionAsync(db, message.AlarmPanelId, message.AlarmPartitionId.Value, false);
                    message.AlarmPartitionId = zone.Id;
                }

                // The hcPartitionId argument becomes the notification's partition, and the tenant
                // comes from the connection.
                await ProcessNotification(tenantId, hcPartitionId, customerId, message);

                await SendACK(integrationId, eventId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// True when this connection's bridge session has logged in.
        /// </summary>
        private bool IsAuthorized() => _sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session) && session.Authorized;

        /// <summary>
        /// Opens its own database, separate from the caller's. It does nothing when there is no
        /// database or the integration id is empty, and the finally block disposes the database
        /// even when sending fails.
        /// </summary>
        private async Task SendACK(string integrationId, Guid eventId)
        {
            var db = await GetDb();
            try
            {
                if(db != null && !string.IsNullOrEmpty(integrationId))
                    await _renbelixDataManager.SendACK(db, integrationId, eventId);
            }
            finally
            {
                db?.Dispose();
            }
        }


        /// <summary>
        /// Builds a notification from the alarm event and passes it to the notification processor.
        /// The local time comes from ToLocalTime, so it follows the hub host's time zone.
        /// </summary>
        public async Task ProcessNotification(Guid tenantId, int partitionId, int customerId, AlarmEvent alarmEvent)
        {
            var createNotificationCtx = new ProtectorNet.Notifications.CreateNotificationContext(
                customerId,
                partitionId,
                alarmEvent.UTCTime,
                alarmEvent.UTCTime.ToLocalTime(),
                alarmEvent.StateId);
            createNotificationCtx.WithStateVal(alarmEvent.StateVal);

            // The panel relationship is always attached; the partition and zone are attached only
            // when their ids are present.
            createNotificationCtx.Relationships.Add(typeof(AlarmPanel), alarmEvent.AlarmPanelId);

            if (alarmEvent.AlarmPartitionId.HasValue)
                createNotificationCtx.Relationships.Add(typeof(AlarmPartition), alarmEvent.AlarmPartitionId.Value);

            if (alarmEvent.AlarmZoneId.HasValue)
                createNotificationCtx.Relationships.Add(typeof(AlarmZone), alarmEvent.AlarmZoneId.Value);

            // Finalize completes the context before it is processed under the given tenant.
            await _notificationProcessor.Process(tenantId, createNotificationCtx.Finalize());
        }
    }
}
