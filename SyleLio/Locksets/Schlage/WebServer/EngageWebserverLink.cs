/*
 * Turns events from Schlage Engage gateways and locks into three effects: updates to in-memory
 * panel and door status entities held by the status tracker, notifications sent through the
 * notification processor, and realtime messages to clients. Most handlers resolve the tenant's
 * database through the locator, find the gateway by its long serial number and the lock by gateway
 * serial plus link id, and skip soft-deleted rows. Panel status entries are keyed by tenant, PANEL
 * category and gateway id, and each lock's door entry is a child of its panel's entry. Audit
 * events go to the audit processor, and unknown gateways go to the unknown-panel tracker.
 */
using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Locksets.Schlage.WebServer.Audits;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ProtectorNet.Locksets.Schlage.WebServer;

public class EngageWebserverLink : IEngageWebServerLink
{
    /// <summary>
    /// Maps a tenant id to that tenant's MainDatabaseContext; every handler that starts from a
    /// serial number queries through it.
    /// </summary>
    private readonly ITenantDatabaseLocator _databaseLocator;

    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly ILogger<EngageWebserverLink> _logger;
    private readonly IUnknownPanelTracker _unknownPanelTracker;
    /// <summary>
    /// Receives the gateway connect and disconnect pushes and the unknown-panel count.
    /// </summary>
    private readonly IRealtimeNotificationReporter _realtimeReporter;
    private readonly IRealtimeNotificationReporter _localNotificationHelper;
    private readonly IEngageAuditProcessor _engageAuditProcessor;
    private readonly IStatusTracker _statusTracker;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Its Gateway property is checked for null before use, so a commissioned lock is only sent a
    /// time update when that object exists.
    /// </summary>
    private readonly IEngageLink _engageLink;

    public EngageWebserverLink(IEngageAuditProcessor engageAuditProcessor,
                        IRealtimeNotificationReporter localNotificationHelper,
                        IRealtimeNotificationReporter realtimeReporter,
                        IUnknownPanelTracker unknownPanelTracker,
                        ILogger<EngageWebserverLink> logger,
                        ITenantDatabaseLocator databaseLocator,
                        IMultiTenantConfigurationManager multiTenantConfigurationManager,
                        INotificationProcessor notificationProcessor,
                        IStatusTracker statusTracker,
                        ITimeProvider timeProvider,
                        IEngageLink engageLink)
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
    }

    /// <summary>
    /// The caller passes the gateway entity, so no database lookup happens here. The panel entry is
    /// marked Online before the notification is built, and the realtime push waits until the
    /// notification has been processed.
    /// </summary>
    public async Task EngageGatewayConnectedNotification(Guid tenantId, string serialNumber, int partitionId, int customerId, bool Connected, SchlageGateway Gateway)
    {
        // The lambda builds a PanelStatusEntity from the gateway's id (cast to uint), MAC address,
        // partition and site, for when the tracker has to create the entry.
        IStatusEntity status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.PANEL, Gateway.Id,
            e => new PanelStatusEntity(tenantId, (uint)Gateway.Id, Gateway.PanelMacAddress, PanelEntityType.ENGAGEGATEWAY, Gateway.PartitionId, Gateway.SiteId, _timeProvider));

        status.UpdateState("Connection", "Online");
        // Each notification gets both a UTC and a local timestamp, and the "PANEL_STATUS" type
        // carries the state value "ONLINE" with the gateway attached.
        CreateNotificationContext createdNotificationContext = NotificationHelpers.CreateNotification(customerId, partitionId, DateTime.UtcNow, DateTime.Now, "PANEL_STATUS")
                                .WithStateVal("ONLINE")
                                .AddPanel(Gateway);

        await _notificationProcessor.Process(tenantId, createdNotificationContext.Finalize());
        await _realtimeReporter.EngageGatewayConnected(tenantId, partitionId, Gateway.PanelMacAddress, customerId);


    }

    /// <summary>
    /// Only the serial number arrives, so the gateway is looked up first. If no live gateway has
    /// that serial, the method returns with no status change, notification or realtime message.
    /// </summary>
    public async Task EngageGatewayDisconnectedNotification(Guid tenantId, string serialNumber, PanelDisconnectionReason disconnectionReason)
    {
        MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
        SchlageGateway Gateway = await db.SchlageGateways.FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumberLong == serialNumber);
        if (Gateway != null)
        {
            // The disconnection reason travels with the "OFFLINE" state value, so the notification
            // can tell why the link dropped.
            CreateNotificationContext createdNotificationContext = NotificationHelpers.CreateNotification(Gateway.CustomerId, Gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "PANEL_STATUS")
                                .WithStateVal("OFFLINE", disconnectionReason)
                                .AddPanel(Gateway);

            // Uses the same tenant, PANEL and gateway id key as the connect path, so both paths
            // update one shared entry.
            IStatusEntity status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.PANEL, Gateway.Id,
                e => new PanelStatusEntity(tenantId, (uint)Gateway.Id, Gateway.PanelMacAddress, PanelEntityType.ENGAGEGATEWAY, Gateway.PartitionId, Gateway.SiteId, _timeProvider));

            status.UpdateState("Connection", "Offline");
            await _notificationProcessor.Process(tenantId, createdNotificationContext.Finalize());
            await _realtimeReporter.EngageGatewayDisonnected(tenantId, Gateway.PartitionId, Gateway.PanelMacAddress, Gateway.CustomerId);
        }
    }

    /// <summary>
    /// The status key comes from the lock's ParentPanel, which the Include loads, not from the
    /// gateway found by serial. The order is: notification, then door marked Online, then lock time
    /// pushed when a gateway object is available.
    /// </summary>
    public async Task EngageLockComissioned(Guid tenantId, string linkId, string gatewaySerialNumber)
    {
        MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
        SchlageGateway Gateway = await db.SchlageGateways.FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumberLong == gatewaySerialNumber);
        SchlageLock Lock = await db.SchlageLocks.FilterSoftDeleted().Include(e => e.ParentPanel).FirstOrDefaultAsync(e => e.GatewaySerialNumber == gatewaySerialNumber && e.LinkId == linkId);
        // "SCHLAGE_LOCK_STATE" notifications carry both the gateway as panel and the lock as door.
        CreateNotificationContext createdNotificationContext = NotificationHelpers.CreateNotification(Gateway.CustomerId, Gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "SCHLAGE_LOCK_STATE")
                                .WithStateVal("SCHLAGE_LOCK_COMISSIONED")
                                .AddPanel(Gateway)
                                .AddDoor(Lock);
        await _notificationProcessor.Process(tenantId, createdNotificationContext.Finalize());
        IStatusEntity status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.PANEL, Lock.ParentPanel.Id,
                e => new PanelStatusEntity(tenantId, (uint)Lock.ParentPanel.Id, Lock.ParentPanel.PanelMacAddress, PanelEntityType.ENGAGEGATEWAY, Lock.ParentPanel.PartitionId, Lock.ParentPanel.SiteId, _timeProvider));
        // The lock's door entry is a child of the panel entry, keyed by lock id and typed by the
        // ENGAGEGLOCK name string.
        DoorStatusEntity door = status.GetOrAddChild(_statusTracker, StatusEntityCategory.DOOR, Lock.Id, DoorEntityType.ENGAGEGLOCK.ToString()) as DoorStatusEntity;
        door.UpdateState("Connection", ConnectionStatus.Online);
        if (_engageLink.Gateway != null)
            await _engageLink.Gateway.UpdateLockTime(Lock, Gateway, tenantId);

    }

    /// <summary>
    /// Follows the same lookup and notification steps as commissioning, but marks the door Offline
    /// and pushes no time update.
    /// </summary>
    public async Task EngageLockLostConnection(Guid tenantId, string linkId, string gatewaySerialNumber)
    {
        MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
        SchlageGateway Gateway = await db.SchlageGateways.FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumberLong == gatewaySerialNumber);
        SchlageLock Lock = await db.SchlageLocks.FilterSoftDeleted().Include(e => e.ParentPanel).FirstOrDefaultAsync(e => e.GatewaySerialNumber == gatewaySerialNumber && e.LinkId == linkId);
        CreateNotificationContext createdNotificationContext = NotificationHelpers.CreateNotification(Gateway.CustomerId, Gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "SCHLAGE_LOCK_STATE")
                                .WithStateVal("SCHLAGE_LOCK_LOST_CONNECTION")
                                .AddPanel(Gateway)
                                .AddDoor(Lock);
        await _notificationProcessor.Process(tenantId, createdNotificationContext.Finalize());
        IStatusEntity status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.PANEL, Lock.ParentPanel.Id,
                e => new PanelStatusEntity(tenantId, (uint)Lock.ParentPanel.Id, Lock.ParentPanel.PanelMacAddress, PanelEntityType.ENGAGEGATEWAY, Lock.ParentPanel.PartitionId, Lock.ParentPanel.SiteId, _timeProvider));
        DoorStatusEntity door = status.GetOrAddChild(_statusTracker, StatusEntityCategory.DOOR, Lock.Id, DoorEntityType.ENGAGEGLOCK.ToString()) as DoorStatusEntity;
        door.UpdateState("Connection", ConnectionStatus.Offline);

    }

    /// <summary>
    /// Only a tamper being cleared has an effect. With tampered false and the door at Tamper, the
    /// door goes to Normal and a TAMPER_NORMAL reader notification is sent. With tampered false and
    /// the door already Normal, nothing happens. With tampered true, nothing happens either.
    /// </summary>
    public async Task EngageLockTamperStatus(Guid tenantId, string linkId, string gatewaySerialNumber, bool tampered)
    {
        MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
        SchlageGateway Gateway = await db.SchlageGateways.FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumberLong == gatewaySerialNumber);
        // InsideReader is included because the tamper-cleared notification is attached to the
        // lock's inside reader, not to the door.
        SchlageLock Lock = await db.SchlageLocks.FilterSoftDeleted().Include(e => e.ParentPanel).Include(e => e.InsideReader).FirstOrDefaultAsync(e => e.GatewaySerialNumber == gatewaySerialNumber && e.LinkId == linkId);
        IStatusEntity status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.PANEL, Lock.ParentPanel.Id,
                e => new PanelStatusEntity(tenantId, (uint)Lock.ParentPanel.Id, Lock.ParentPanel.PanelMacAddress, PanelEntityType.ENGAGEGATEWAY, Lock.ParentPanel.PartitionId, Lock.ParentPanel.SiteId, _timeProvider));
        DoorStatusEntity door = status.GetOrAddChild(_statusTracker, StatusEntityCategory.DOOR, Lock.Id, DoorEntityType.ENGAGEGLOCK.ToString()) as DoorStatusEntity;
        if (!tampered && door.Tamper == TamperStatus.Tamper)
        {
            door.UpdateState("Tamper", TamperStatus.Normal);
            // Uses the "READER_STATUS" type rather than "SCHLAGE_LOCK_STATE", because the event is
            // reported against the reader.
            CreateNotificationContext createdNotificationContext = NotificationHelpers.CreateNotification(Gateway.CustomerId, Gateway.PartitionId, DateTime.UtcNow, DateTime.Now, "READER_STATUS")
                                    .WithStateVal("TAMPER_NORMAL")
                                    .AddReader(Lock.InsideReader);
            await _notificationProcessor.Process(tenantId, createdNotificationContext.Finalize());
        }
    }

    /// <summary>
    /// Leading zeros are stripped from the serial to get the MAC form used for the tenant lookup,
    /// so "000123" becomes "123". After the lookup, only the raw event body is logged.
    /// </summary>
    public async Task GatewayAuditProcess(string gatewaySerialNumber, EngageEventMessage message)
    {
        string GatewayMacAddress = gatewaySerialNumber.TrimStart('0');
        TenantConfig tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(GatewayMacAddress);

        MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenant.Id);
        Guid tenantId = tenant.Id;
        string gatewayMessage = message.Event.EventBody;
        // The gateway's event body is written unchanged at information level.
        _logger.LogInformation(gatewayMessage);
    }

    /// <summary>
    /// Passes the tenant and the wrapped audit to the audit processor with no checks or changes.
    /// </summary>
    public async Task EngageAuditProcessing(Guid tenantId, EngageAuditWrapper engageAudit)
    {
        await _engageAuditProcessor.ProcessAsync(tenantId, engageAudit);
    }

    /// <summary>
    /// Records the gateway's IP and serial for the tenant, then reports the tenant's total number
    /// of unknown panels, not just the new one. For example, a third unknown gateway sends a count
    /// of 3.
    /// </summary>
    public async Task AddUnknownGateway(string gatewaySerialNumber, string IPAdress, Guid TenantId)
    {
        Guid tenantId = TenantId;
        _unknownPanelTracker.TrackEngageGateway(IPAdress, gatewaySerialNumber, tenantId);
        int panelCount = _unknownPanelTracker.GetPanels(tenantId).Count;
        await _realtimeReporter.UnknownPanelConnected(tenantId, panelCount);
    }

    /// <summary>
    /// The gateway and lock entities come from the caller, so no database access happens here. The
    /// lock state is written on every call, and each nullable argument is applied only when it has
    /// a value. For example, locked true with the rest null sets only Lock to Locked.
    /// </summary>
    public async Task LockStatusUpdate(Guid tenantId, SchlageGateway gateway, SchlageLock door, bool locked, OverrideType? overrideType, DoorTimeZoneMode? timeZoneMode, bool? DoorOpen)
    {
        IStatusEntity gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.PANEL, gateway.Id,
        e => new PanelStatusEntity(tenantId, (uint)gateway.Id, gateway.PanelMacAddress, PanelEntityType.ENGAGEGATEWAY, gateway.PartitionId, gateway.SiteId, _timeProvider));
        DoorStatusEntity locksetStatus = gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.DOOR, door.Id, DoorEntityType.ENGAGEGLOCK.ToString()) as DoorStatusEntity;
        // The two branches cover both values of locked, so the Lock state is overwritten on each
        // call.
        if (locked)
            locksetStatus.UpdateState("Lock", DoorLockState.Locked);
        else if (!locked)

            locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
        // A null DoorOpen leaves the stored position as it was, while true and false map to OPEN
        // and CLOSE.
        if (DoorOpen == true)
            locksetStatus.UpdateState("Position", DoorStatus.OPEN);
        else if (DoorOpen == false)
            locksetStatus.UpdateState("Position", DoorStatus.CLOSE);
        // Override and TimeZone keep their stored values unless the caller supplies new ones.
        if (overrideType.HasValue)
            locksetStatus.UpdateState("Override", overrideType);
        if (timeZoneMode.HasValue)
            locksetStatus.UpdateState("TimeZone", timeZoneMode);
    }
}
