/*
 * Bridges events from the wireless lock gateway link into the tenant's in-memory status tracker,
 * its notification pipeline and the realtime reporter. Each handler opens the tenant database
 * through the locator and skips soft-deleted rows. Gateways are found by their long serial number,
 * and locks by their gateway serial together with their link id. A handler then gets or creates
 * the gateway's panel status entity and, for lock events, the door child beneath it, before it
 * sends notifications or live updates. When the whole link connection ends, every gateway of every
 * enabled tenant, or of the default tenant alone outside multi-tenant mode, goes offline through
 * the same disconnect path that a single gateway uses.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Locksets.Schlage.WebServer.Audits;
using ProtectorNet.NCE;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using static ProtectorNet.Controllers.Gen1.Status.PanelStatusEntity;
using ProtectorNet.StatusManager.Abstract.Enums;
using static ProtectorNet.Controllers.Gen1.Status.DoorStatusEntity;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
namespace ProtectorNet.Locksets.Schlage.WebServer
{
    /// <summary>
    /// Holds only readonly injected collaborators, so all shared state lives in the status tracker,
    /// the unknown panel tracker and the engage link.
    /// </summary>
    public class EngageWebserverLink : IEngageWebServerLink
    {     
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly INotificationProcessor _notificationProcessor;
        private readonly ILogger<EngageWebserverLink> _logger;
        private readonly IUnknownPanelTracker _unknownPanelTracker;
        private readonly IRealtimeNotificationReporter _realtimeReporter;
        private readonly IRealtimeNotificationReporter _localNotificationHelper;
        private readonly IEngageAuditProcessor _engageAuditProcessor;
        private readonly IStatusTracker _statusTracker;
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Told when the connection ends; its Gateway property may be null, which the commissioning
        /// handler checks before syncing lock time.
        /// </summary>
        private readonly IEngageLink _engageLink;
        /// <summary>
        /// Passed into every panel status entity this class creates, along with the time provider.
        /// </summary>
        private readonly IDeviceFeatureCache _featureCache;
        

        /// <summary>
        /// Two parameters share the IRealtimeNotificationReporter type, so which instance lands in
        /// which field depends only on argument position at the call site.
        /// </summary>
        public EngageWebserverLink(IEngageAuditProcessor engageAuditProcessor, IRealtimeNotificationReporter localNotificationHelper, IRealtimeNotificationReporter realtimeReporter, IUnknownPanelTracker unknownPanelTracker, ILogger<EngageWebserverLink> logger, ITenantDatabaseLocator databaseLocator, IMultiTenantConfigurationManager multiTenantConfigurationManager, INotificationProcessor notificationProcessor, IStatusTracker statusTracker, ITimeProvider timeProvider, IEngageLink engageLink, IDeviceFeatureCache featureCache)
        {
            _databaseLocator = databaseLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _notificationProcessor = notificationProcessor;
            _logger = logger;
            _unknownPanelTracker = unknownPanelTracker;
            _realtimeReporter = realtimeReporter;
            _localNotificationHelper = localNotificationHelper;
            _engageAuditProcessor = engageAuditProcessor;
            _statusTracker = statusTracker;
            _timeProvider = timeProvider;
            _engageLink = engageLink;
            _featureCache = featureCache;
        }

        /// <summary>
        /// Informs the link first, then sends a ManualOffline disconnect for each stored gateway;
        /// for example, two tenants with three gateways each produce six disconnect notifications
        /// and six live updates.
        /// </summary>
        public async Task EngageLinkConnectionEnded()
        {
            _engageLink.ConnectionEnded();

            // Multi-tenant mode walks every enabled tenant; otherwise the list holds just the
            // default tenant.
            List<TenantConfig> toProcess = _multiTenantConfigurationManager.MultiTenantMode ? _multiTenantConfigurationManager.GetEnabledTenants().ToList() : new List<TenantConfig>() { _multiTenantConfigurationManager.GetDefaulTenant(null) };

            foreach (var tenant in toProcess)
            {
                using (var db = await _databaseLocator.LocateDatabase(tenant.Id))
                {
                    // Serials are read into a list before the loop, so the query has finished
                    // before any disconnect runs; each disconnect then opens its own context and
                    // looks the gateway up again by serial.
                    List<string> gatewaySerialNumbers = await db.SchlageGateways.FilterSoftDeleted().Select(e => e.SerialNumberLong).ToListAsync();

                    foreach (var serialNumber in gatewaySerialNumbers)
                    {
                        await EngageGatewayDisconnectedNotification(tenant.Id, serialNumber, PanelDisconnectionReason.ServerShuttingDown);
                    }
                }

            }
        }

        /// <summary>
        /// Turns the gateway serial into a MAC to find the owning tenant, then logs the event body
        /// at Information level.
        /// </summary>
        public async Task GatewayAuditProcess(string gatewaySerialNumber, EngageEventMessage message)
        {
            // Only leading zeros are stripped, so a serial such as "000A1B20" becomes "A1B20", and
            // the trailing zero stays.
            string GatewayMacAddress = gatewaySerialNumber.TrimStart('0');

            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(GatewayMacAddress);
            using (var db = await _databaseLocator.LocateDatabase(tenant.Id))
            {
                var tenantId = tenant.Id;
                var gatewayMessage = message.Event.EventBody;
                _logger.LogInformation(gatewayMessage);
            }
        }

        /// <summary>
        /// Audits are handed straight to the audit processor under the tenant the caller already
        /// resolved.
        /// </summary>
        public async Task EngageAuditProcessing(Guid tenantId, EngageAuditWrapper engageAudit)
        {
            await _engageAuditProcessor.ProcessAsync(tenantId, engageAudit);
        }




        /// <summary>
        /// The count is read from the tracker after this gateway is tracked, so the live update
        /// carries the tenant's total of unknown panels including this one, whether or not the
        /// tracker had it already.
        /// </summary>
        public async Task AddUnknownGateway(string gatewaySerialNumber, string IPAdress, Guid TenantId)
        {
            Guid tenantId = TenantId;
            _unknownPanelTracker.TrackEngageGateway(IPAdress, gatewaySerialNumber, tenantId);
            int count = _unknownPanelTracker.GetPanels(tenantId).Count;
            await _realtimeReporter.UnknownPanelConnected(tenantId, count);
        }

        /// <summary>
        /// Writes lock, position, override and time zone state for one lock into the tracker,
        /// without touching the database or sending notifications. The lock state is always
        /// written. Position, override and time zone are written only when a value is given, so a
        /// null keeps whatever the entity held before.
        /// </summary>
        public async Task LockStatusUpdate(Guid tenantId, SchlageGateway gateway, SchlageLock door, bool locked, OverrideType? overrideType, DoorTimeZoneMode? timeZoneMode, bool? DoorOpen)
        {
            // The factory runs only when the tracker has no panel entry for this gateway id; the
            // int id is cast to uint for the entity.
            IStatusEntity gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, gateway.Id, (e) => new PanelStatusEntity(tenantId, (uint)gateway.Id, gateway.PanelMacAddress, PanelEntityType.EngageGateway, gateway.PartitionId, gateway.SiteId, _timeProvider, _featureCache));
            // The door child is keyed by the lock's id beneath the gateway's panel entity and is
            // typed as an EngageLock door.
            DoorStatusEntity locksetStatus = gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id, DoorEntityType.EngageLockset.ToString()) as DoorStatusEntity;

            if(locked)
                locksetStatus.UpdateState("Lock", DoorLockState.Locked);
            else if(!locked)
                locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);

            // DoorOpen is three-valued: true gives open, false gives closed, and null leaves
            // position unchanged.
            if (DoorOpen == true)
                locksetStatus.UpdateState("Position", DoorStatus.Open);
            else if (DoorOpen == false)
                locksetStatus.UpdateState("Position", DoorStatus.Closed);

            // The nullable value is passed to UpdateState as it is, after the HasValue check.
            if (overrideType.HasValue) 
                locksetStatus.UpdateState("Override", overrideType);
            if (timeZoneMode.HasValue)
                locksetStatus.UpdateState("TimeZone", timeZoneMode);

        }

        /// <summary>
        /// Relays a progress message for one lockset to live clients, along with its error and
        /// completion flags.
        /// </summary>
        public async Task DatabaseUpdateStatus(Guid tenantId, int customerId, int partitionId, string locksetSerialShort, string message, int percent, bool isError = false, bool isComplete = false)
        {
            await _realtimeReporter.TableUpdateStatus(tenantId, customerId, partitionId, locksetSerialShort, message, isError, isComplete);
        }

        /// <summary>
        /// Marks the gateway online in the tracker, then sends a PANEL_STATUS notification with
        /// state ONLINE, then pushes the realtime connected update. The status is updated before
        /// the notification goes out. Uses the Gateway entity the caller passes in.
        /// </summary>
        public async Task EngageGatewayConnectedNotification(Guid tenantId, string serialNumber, int partitionId, int customerId, bool Connected, SchlageGateway Gateway)
        {
            IStatusEntity gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, Gateway.Id, (e) => new PanelStatusEntity(tenantId, (uint)Gateway.Id, Gateway.PanelMacAddress , PanelEntityType.EngageGateway, Gateway.PartitionId, Gateway.SiteId, _timeProvider, _featureCache));
            gatewayStatus.UpdateState("Connection", ConnectionStatus.Online);
            // Both a UTC timestamp and a local timestamp are given to the notification.
            var notification = NotificationHelpers.CreateNotification(customerId, partitionId, DateTime.UtcNow, DateTime.Now, "PANEL_STATUS")
               .WithStateVal(new[] { "ONLINE" })
               .AddPanel(Gateway);
            await _notificationProcessor.Process(tenantId, notification.Finalize());
            await _realtimeReporter.EngageGatewayConnected(tenantId, partitionId, Gateway.PanelMacAddress, customerId, Connected);
        }

        /// <summary>
        /// Does nothing at all when no live gateway matches the serial, so unknown or soft-deleted
        /// gateways raise no notification and leave the tracker unchanged.
        /// </summary>
        public async Task EngageGatewayDisconnectedNotification(Guid tenantId, string serialNumber, PanelDisconnectionReason disconnectionReason)
        {
            using (var db = await _databaseLocator.LocateDatabase(tenantId))
            {
                SchlageGateway Gateway = await db.SchlageGateways.FilterSoftDeleted().Where(e => e.SerialNumberLong == serialNumber).FirstOrDefaultAsync();
                if (Gateway != null)
                {
                    // The state value is an object array, so it can carry the "OFFLINE" string and
                    // the disconnection reason enum together.
                    var notification = NotificationHelpers.CreateNotification(Gateway.CustomerId, Gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "PANEL_STATUS")
                        .WithStateVal(new object[] { "OFFLINE", disconnectionReason })
                        .AddPanel(Gateway);

                    // The entity is created if it is absent, so a gateway the tracker has never
                    // seen is still recorded as offline.
                    IStatusEntity gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, Gateway.Id, (e) => new PanelStatusEntity(tenantId, (uint)Gateway.Id, Gateway.PanelMacAddress, PanelEntityType.EngageGateway, Gateway.PartitionId, Gateway.SiteId, _timeProvider, _featureCache));
                    gatewayStatus.UpdateState("Connection", ConnectionStatus.Offline);
                    await _notificationProcessor.Process(tenantId, notification.Finalize());
                    await _realtimeReporter.EngageGatewayDisonnected(tenantId, Gateway.PartitionId, Gateway.PanelMacAddress, Gateway.CustomerId, false);
                }
            }

        }


        /// <summary>
        /// Both gateway and lock must exist; if either is missing it logs an error and returns
        /// before any status or notification change. On success it marks the lock's door entity
        /// online, sends SCHLAGE_LOCK_COMISSIONED and, when the link holds a gateway, pushes the
        /// lock's time.
        /// </summary>
        public async Task EngageLockComissioned(Guid tenantId, string linkId, string gatewaySerialNumber)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                SchlageGateway? gateway = await db.SchlageGateways.FilterSoftDeleted()
                   
                    .Where(e => e.SerialNumberLong == gatewaySerialNumber)
                    .FirstOrDefaultAsync();

                // ParentPanel is included because the status entity below is keyed by the lock's
                // parent panel rather than by the gateway found above.
                SchlageLock? aLock = await db.SchlageLocks.FilterSoftDeleted()
                    .Include(e => e.ParentPanel)
                    .Where(e => e.GatewaySerialNumber == gatewaySerialNumber && e.LinkId == linkId)
                    .FirstOrDefaultAsync();
                if (gateway == null)
                {
                    _logger.LogError("EngageLockComissioned could not find gateway with serial number {0}", gatewaySerialNumber);
                    return;
                }


                if (aLock == null)
                {
                    _logger.LogError("EngageLockComissioned could not find lock with link id {0}", linkId);
                    return;
                }




                var notification = NotificationHelpers.CreateNotification(gateway.CustomerId, gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "SCHLAGE_LOCK_STATE")
                    .WithStateVal("SCHLAGE_LOCK_COMISSIONED")
                    .AddPanel(gateway)
                    .AddDoor(aLock);

                // The panel entity comes from the lock's ParentPanel. The notification uses the
                // gateway row found by serial.
                IStatusEntity gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, aLock.ParentPanel.Id, (e) => new PanelStatusEntity(tenantId, (uint)aLock.ParentPanel.Id, aLock.ParentPanel.PanelMacAddress, PanelEntityType.EngageGateway, aLock.ParentPanel.PartitionId, aLock.ParentPanel.SiteId, _timeProvider, _featureCache));
                DoorStatusEntity locksetStatus = gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, aLock.Id, DoorEntityType.EngageLockset.ToString()) as DoorStatusEntity;
                locksetStatus.UpdateState("Connection", ConnectionStatus.Online);
                await _notificationProcessor.Process(tenantId, notification.Finalize());
                _logger.LogDebug($"EngageLockCommisision UpdateLocks Time {gateway.PanelMacAddress}");
                // Time sync is skipped when the link has no gateway. The status update and
                // notification above still take effect.
                if (_engageLink.Gateway != null)
                    await _engageLink.Gateway.UpdateLockTime(aLock, gateway, tenantId);

            }
        }

        /// <summary>
        /// Follows the commissioning flow, but marks the door entity offline, sends
        /// SCHLAGE_LOCK_LOST_CONNECTION and does no time sync.
        /// </summary>
        public async Task EngageLockLostConnection(Guid tenantId, string linkId, string gatewaySerialNumber)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                SchlageGateway? gateway = await db.SchlageGateways.FilterSoftDeleted()

                    .Where(e => e.SerialNumberLong == gatewaySerialNumber)
                    .FirstOrDefaultAsync();

                SchlageLock? aLock = await db.SchlageLocks.FilterSoftDeleted()
                    .Include(e => e.ParentPanel)
                    .Where(e => e.GatewaySerialNumber == gatewaySerialNumber && e.LinkId == linkId)
                    .FirstOrDefaultAsync();
                if (gateway == null)
                {
                    _logger.LogError("EngageLockComissioned could not find gateway with serial number {0}", gatewaySerialNumber);
                    return;
                }


                if (aLock == null)
                {
                    _logger.LogError("EngageLockComissioned could not find lock with link id {0}", linkId);
                    return;
                }




                // The notification names both the gateway and the lock, so it is tied to the panel
                // and to the door.
                var notification = NotificationHelpers.CreateNotification(gateway.CustomerId, gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "SCHLAGE_LOCK_STATE")
                    .WithStateVal("SCHLAGE_LOCK_LOST_CONNECTION")
                    .AddPanel(gateway)
                    .AddDoor(aLock);

                IStatusEntity gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, aLock.ParentPanel.Id, (e) => new PanelStatusEntity(tenantId, (uint)aLock.ParentPanel.Id, aLock.ParentPanel.PanelMacAddress, PanelEntityType.EngageGateway, aLock.ParentPanel.PartitionId, aLock.ParentPanel.SiteId, _timeProvider, _featureCache));
                DoorStatusEntity locksetStatus = gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, aLock.Id, DoorEntityType.EngageLockset.ToString()) as DoorStatusEntity;
                locksetStatus.UpdateState("Connection", ConnectionStatus.Offline);
                await _notificationProcessor.Process(tenantId, notification.Finalize());
            }
        }

        /// <summary>
        /// Acts only when both gateway and lock are found and the report is a change from Tampered
        /// to not tampered. Only that change updates the tracker and sends a READER_STATUS
        /// TAMPER_NORMAL notification.
        /// </summary>
        public async Task EngageLockTamperStatus(Guid tenantId, string linkId, string gatewaySerialNumber, bool tampered)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                SchlageGateway? gateway = await db.SchlageGateways.FilterSoftDeleted()
                    .Where(e => e.SerialNumberLong == gatewaySerialNumber)
                    .FirstOrDefaultAsync();

                // InsideReader is included because the notification is raised against the lock's
                // inside reader rather than the door.
                SchlageLock? aLock = await db.SchlageLocks.FilterSoftDeleted()
                    .Include(e => e.ParentPanel)
                    .Include(e=> e.InsideReader)
                    .Where(e => e.GatewaySerialNumber == gatewaySerialNumber && e.LinkId == linkId)
                    .FirstOrDefaultAsync();

                if (aLock != null && gateway != null)
                {
                    IStatusEntity gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, aLock.ParentPanel.Id, (e) => new PanelStatusEntity(tenantId, (uint)aLock.ParentPanel.Id, aLock.ParentPanel.PanelMacAddress,PanelEntityType.EngageGateway ,aLock.ParentPanel.PartitionId, aLock.ParentPanel.SiteId, _timeProvider, _featureCache));
                    DoorStatusEntity locksetStatus = gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, aLock.Id, DoorEntityType.EngageLockset.ToString()) as DoorStatusEntity;
                    // A repeated false report finds the entity already normal and sends nothing
                    // more, and a true report makes no change here. For example, false after
                    // Tampered gives Normal plus one notification, and a second false does
                    // nothing.
                    if (tampered == false && locksetStatus.Tamper == Controllers.Gen1.Status.TamperStatus.Tamper)
                    {
                        locksetStatus.UpdateState("Tamper", TamperStatus.Normal);
                        var notification = NotificationHelpers.CreateNotification(gateway.CustomerId, gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "READER_STATUS")
                               .WithStateVal("TAMPER_NORMAL")
                               .AddReader(aLock.InsideReader);
                        await _notificationProcessor.Process(tenantId, notification.Finalize());
                    }
                }
            }
        }
    }
}
