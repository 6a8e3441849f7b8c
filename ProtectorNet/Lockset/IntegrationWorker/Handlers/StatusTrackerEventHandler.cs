/*
 * Turns a panel poll event into status updates for one gateway and, optionally, one lock. It opens
 * the tenant's database and reads the gateway device record, its integration config and a gateway
 * row. It then marks the gateway key as received in the request tracker and upserts a gateway
 * snapshot into the status store. Panel entities in the shared status tracker are created through
 * GetOrAdd and given a connection state. When the event also names a lockset, the same steps run
 * for the lock, and the door entities under the panels receive battery and connection values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.IntegrationWorker.Status;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

namespace ProtectorNet.Lockset.IntegrationWorker.Handlers;

/// <summary>
/// Only panel poll events get any processing, because CanHandle filters on that type and
/// HandleAsync switches on the same type.
/// </summary>
internal class StatusTrackerEventHandler : ICanonicalEventHandler
{
    private readonly ILogger<StatusTrackerEventHandler> _logger;
    /// <summary>
    /// Request tracker where each handled poll marks its gateway key and, when a lockset is named,
    /// its lock key.
    /// </summary>
    private readonly StatusRequestTracker _tracker;
    /// <summary>
    /// Store that receives a new gateway snapshot on every handled poll, and a lock snapshot when a
    /// lockset is named.
    /// </summary>
    private readonly LocksetIntegrationStatusStore _store;
    /// <summary>
    /// Registry of live panel and door entities, addressed by tenant, entity category and database
    /// id.
    /// </summary>
    private readonly IStatusTracker _statusTracker;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// This is not used directly here; it is only passed into newly built panel entities.
    /// </summary>
    private readonly IDeviceFeatureCache _featureCache;
    private readonly ITenantDatabaseLocator _dbLocator;

    public bool CanHandle(CanonicalEvent ev) => ev.Type == CanonicalEventType.DeviceStatusChanged;

    public StatusTrackerEventHandler(StatusRequestTracker tracker, LocksetIntegrationStatusStore store, ILogger<StatusTrackerEventHandler> logger, IStatusTracker statusTracker
        , ITimeProvider timeProvider, IDeviceFeatureCache featureCache
        , ITenantDatabaseLocator dbLocator)
    {
        _tracker = tracker;
        _store = store;
        _logger = logger;
        _statusTracker = statusTracker;
        _timeProvider = timeProvider;
        _featureCache = featureCache;
        _dbLocator = dbLocator;
    }

    /// <summary>
    /// A null input becomes an empty string, and " ab12 " becomes "AB12". Status keys and snapshots
    /// use this form.
    /// </summary>
    private static string Norm(string? s) => (s ?? "").Trim().ToUpperInvariant();

    /// <summary>
    /// Removes colon and dash separators and uppercases the result, so "aa:bb-cc" becomes "AABBCC".
    /// A null input yields an empty string.
    /// </summary>
    private static string? NormalizeMac(string? mac) => (mac ?? "").Replace(":", "").Replace("-", "").ToUpperInvariant();

    /// <summary>
    /// Any event type other than PanelPoll falls through the switch and does nothing.
    /// </summary>
    public async Task HandleAsync(CanonicalEvent ev, CancellationToken ct)
    {
        switch (ev.Type)
        {
            case CanonicalEventType.DeviceStatusChanged:
                {
                    // A database context is opened for the event's tenant and disposed when this
                    // case block ends.
                    using var db = await _dbLocator.LocateDatabase(ev.TenantId);
                    // Without a gateway id nothing is recorded at all, and that includes the lock
                    // part, because the lockset branch sits inside this block.
                    if (!string.IsNullOrWhiteSpace(ev.GatewayExternalId))
                    {
                        var tenantId = ev.TenantId;
                        var integrationKey = ev.IntegrationKey;
                        var gExternalId = Norm(ev.GatewayExternalId);
                        // The query compares against the event's raw gateway id, not the
                        // normalized gExternalId used for status keys.
                        var gatewayDevice = await db.LocksetIntegrationDevices
                            .Where(d => d.ExternalEntityId == ev.GatewayExternalId
                                        && d.EntityType == "Gateway"
                                        && d.DeletedOn == null)
                            .FirstOrDefaultAsync(ct);
                        var panelMac = NormalizeMac(gatewayDevice?.ExternalKey) ?? gExternalId;
                        // The config is read only when a gateway device row exists. Its partition
                        // and site default to 0 when it is missing.
                        var gatewayConfig = gatewayDevice != null
                            ? await db.LocksetIntegrationConfigs
                                .Where(c => c.Id == gatewayDevice.IntegrationConfigId)
                                .FirstOrDefaultAsync(ct)
                            : null;
                        var partitionId = gatewayConfig?.PartitionId ?? 0;
                        var siteId = gatewayConfig?.SiteId ?? 0;
                        // A zero id means no gateway device row was found, and it skips the first
                        // panel update below.
                        var panelDbId = gatewayDevice?.Id ?? 0;

                        // A second lookup in the gateways table supplies another panel id. That id
                        // counts only if the row is a HardwarePanel; otherwise panelDbId2 stays 0.
                        var gateway = await db.LocksetIntegrationGateways
                        .Where(g => g.ExternalDeviceId == ev.GatewayExternalId
                                    && g.DeletedOn == null)
                        .FirstOrDefaultAsync(ct);
                        var panelDbId2 = (gateway as HardwarePanel)?.Id ?? 0;

                        // The gateway key is built from the tenant, the integration key and the
                        // normalized gateway id, and it is marked received before the snapshot is
                        // stored.
                        var gKey = StatusKeys.Gateway(tenantId, integrationKey, gExternalId);
                        _tracker.MarkReceived(gKey);

                        // Any event name other than "device.offline" counts as online, including a
                        // null name.
                        var isOnline = ev.EventName != "device.offline";
                        // The snapshot timestamp comes from DateTimeOffset.UtcNow, not from the
                        // injected time provider.
                        _store.UpsertGateway(new GatewayStatusSnapshot(
                            TenantId: tenantId,
                            Provider: integrationKey,
                            GatewayId: gExternalId,
                            PanelMacAddress: panelMac,
                            LastSeenAt: DateTimeOffset.UtcNow,
                            IsOnline: isOnline,
                            Summary: ev.Summary));

                        // The factory lambda supplies a ZQ panel entity carrying the MAC,
                        // partition and site. Connection is then set to Connected or Disconnected
                        // from isOnline.
                        if (panelDbId > 0)
                        {
                            var entity = _statusTracker.GetOrAdd(tenantId
                                , StatusEntityCategory.Panel
                                , panelDbId
                                , _ => new PanelStatusEntity(tenantId, (uint)panelDbId, panelMac, PanelEntityType.LocksetIntegration
                                    , partitionId, siteId, _timeProvider, _featureCache));
                            entity.UpdateState("Connection", isOnline
                                ? ReaderConnectionStatus.Online
                                : ReaderConnectionStatus.Offline);
                        }
                        // Both panel ids get the same connection state when they are positive, so
                        // a gateway found in both tables updates two panel entities.
                        if (panelDbId2 > 0)
                        {
                            var entity = _statusTracker.GetOrAdd(tenantId
                                , StatusEntityCategory.Panel
                                , panelDbId2
                                , _ => new PanelStatusEntity(tenantId, (uint)panelDbId2, panelMac ?? "", PanelEntityType.LocksetIntegration
                                    , partitionId, siteId, _timeProvider, _featureCache));
                            entity.UpdateState("Connection", isOnline
                                ? ReaderConnectionStatus.Online
                                : ReaderConnectionStatus.Offline);
                        }

                        // The topic falls back to "(none)" when the event has no raw payload or
                        // topic.
                        _logger.LogInformation("Dorma-Eplex Gateway {State}. Key={Key} MAC={Mac} Topic={Topic}",
                            isOnline ? "ONLINE" : "OFFLINE", gKey, panelMac, ev.Raw?.Topic ?? "(none)");

                        // The lock part runs only when the event carries a lockset id as well as
                        // the gateway id.
                        if (!string.IsNullOrWhiteSpace(ev.LocksetExternalId))
                        {
                            var laExternalId = Norm(ev.LocksetExternalId);
                            var device = await db.LocksetIntegrationDevices
                                .Where(d => d.ExternalEntityId == ev.LocksetExternalId
                                            && d.EntityType == "Lockset"
                                            && d.DeletedOn == null)
                                .FirstOrDefaultAsync(ct);
                            // The lock key combines the parent gateway id from the lockset device
                            // row with the normalized lock id. When no device row is found, the
                            // gateway part is an empty string.
                            var lKey = StatusKeys.Lock(ev.TenantId, ev.IntegrationKey,
                                    Norm(device?.ParentExternalEntityId ?? ""), laExternalId);
                            _tracker.MarkReceived(lKey);

                            // States are picked by StateId. A missing or unparsable value leaves
                            // remoteUnlock false, so "True" gives true but "1" gives false.
                            var remoteUnlockRaw = ev.States.FirstOrDefault(s => s.StateId == "RemoteUnlock")?.StateVal;
                            bool.TryParse(remoteUnlockRaw, out var remoteUnlock);
                            var lockTimeRaw = ev.States.FirstOrDefault(s => s.StateId == "LockTime")?.StateVal;
                            // LockTime becomes a DateTime only if it parses; otherwise lastOpen
                            // stays null.
                            DateTime? lastOpen = DateTime.TryParse(lockTimeRaw, out var lt) ? lt : null;
                            var thumbTurnRaw = ev.States.FirstOrDefault(s => s.StateId == "ThumbTurnPresent")?.StateVal;

                            var voltageRaw = ev.States.FirstOrDefault(s => s.StateId == "Voltage")?.StateVal;
                            var batteryStatusRaw = ev.States.FirstOrDefault(s => s.StateId == "BatteryStatus")?.StateVal;

                            // The lock is always recorded as online, with alarm code 0 and
                            // description "Normal". BatteryStatusRaw becomes an int only when the
                            // raw state parses, so "3" gives 3, while "x" or an absent state gives
                            // null. Voltage and thumb-turn values are passed on as raw strings.
                            _store.UpsertLock(new LockStatusSnapshot(
                                TenantId: ev.TenantId,
                                Provider: ev.IntegrationKey,
                                GatewayId: Norm(device?.ParentExternalEntityId ?? ""),
                                LockId: laExternalId,
                                LastSeenAt: DateTimeOffset.UtcNow,
                                IsOnline: true,
                                Voltage: voltageRaw,
                                BatteryStatus: batteryStatusRaw is not null
                                    ? int.TryParse(batteryStatusRaw, out var bs) ? bs : null
                                    : null,
                                Summary: ev.Summary,
                                RemoteUnlock: remoteUnlock,
                                LockTime: lastOpen,
                                ThumbTurnPresent: thumbTurnRaw));

                            // The door is found by the event's raw lock id. Its id counts only
                            // when the row is a DoorBase; otherwise doorDbId stays 0.
                            var door = await db.Set<LocksetIntegrationDoor>()
                                .Where(d => d.ExternalDeviceId == ev.LocksetExternalId
                                            && d.DeletedOn == null)
                                .FirstOrDefaultAsync(ct);
                            var doorDbId = (door as DoorBase)?.Id ?? 0;

                            // Door entities are touched only when both the first panel id and the
                            // door id are positive.
                            if (panelDbId > 0 && doorDbId > 0)
                            {
                                var panelEntity = _statusTracker.GetOrAdd(ev.TenantId
                                    , StatusEntityCategory.Panel
                                    , panelDbId
                                    , _ => new PanelStatusEntity(ev.TenantId, (uint)panelDbId, panelMac ?? "", PanelEntityType.LocksetIntegration
                                        , partitionId, siteId, _timeProvider, _featureCache));
                                var panel2Entity = _statusTracker.GetOrAdd(ev.TenantId
                                    , StatusEntityCategory.Panel
                                    , panelDbId2
                                    , _ => new PanelStatusEntity(ev.TenantId, (uint)panelDbId, panelMac ?? "", PanelEntityType.LocksetIntegration
                                        , partitionId, siteId, _timeProvider, _featureCache));
                                // The same door id is attached as a child under both panel
                                // entities. The casts yield null if the child is not a
                                // DoorStatusEntity, and the null checks below then skip that door.
                                var doorEntity = panelEntity.GetOrAddChild(_statusTracker
                                        , StatusEntityCategory.Door, doorDbId, "LocksetIntegration") as DoorStatusEntity;
                                var doorEntity2 = panel2Entity.GetOrAddChild(_statusTracker
                                        , StatusEntityCategory.Door, doorDbId, "LocksetIntegration") as DoorStatusEntity;

                                if (doorEntity is not null)
                                {
                                    // Battery is mapped through ToBatteryStatus only when
                                    // BatteryStatus parses as an int, so a missing value keeps the
                                    // door's previous battery. Connection is set to Connected
                                    // either way.
                                    if (int.TryParse(ev.States.FirstOrDefault(s => s.StateId == "BatteryStatus")?.StateVal, out var status))
                                    {
                                        doorEntity.Battery = DormaRules.ToBatteryStatus(status);
                                    }
                                    doorEntity.Connection = ConnectionStatus.Online;
                                }

                                if (doorEntity2 is not null)
                                {
                                    // This applies the same battery and connection update to the
                                    // door under the second panel entity.
                                    if (int.TryParse(ev.States.FirstOrDefault(s => s.StateId == "BatteryStatus")?.StateVal, out var status))
                                    {
                                        doorEntity2.Battery = DormaRules.ToBatteryStatus(status);
                                    }
                                    doorEntity2.Connection = ConnectionStatus.Online;
                                }
                            }
                        }
                    }

                    // The break ends the poll case whether or not a gateway or lock was found.
                    break;
                }
        }
    }
}
