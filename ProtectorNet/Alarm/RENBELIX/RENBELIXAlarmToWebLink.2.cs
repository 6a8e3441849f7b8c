/*
 * Carries events from an alarm-panel integration into the web side and turns its triggers into
 * database lookups and controller commands. Connection changes and keypad text go out as SignalR
 * messages to groups named with a "tenant::{tenantId}::" prefix. Alarm events become
 * notifications. Panel, partition and zone triggers are first resolved against the tenant database
 * and then handed to the linking manager. Partition triggers also send a command to each connected
 * door controller that holds doors bound to that partition. Status reports always fetch or create
 * the panel's status entity first, then write onto it or onto a partition or zone child under it.
 */
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.CommServer.Commands;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.NCE;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.EntityFrameworkCore;
using DoorStatus = ProtectorNet.Controllers.Gen1.CommServer.Messages.Incoming.DoorStatusReport.DoorStatus;

namespace ProtectorNet.Alarm.RENBELIX;

/// <summary>
/// Every field is readonly and set once in the constructor, so any state shared between calls lives
/// in the tracker, the hub, the database and the panel state manager.
/// </summary>
public class RENBELIXAlarmToWebLink : IAlarmToWebLink {
    private readonly IStatusTracker _statusTracker;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly IHubContext<NotificationHub> _notificationHub;
    private readonly ILinkingManager _linkingManager;
    private readonly ITimeProvider _timeProvider;
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly IPanelStateManager _panelStateManager;

    public RENBELIXAlarmToWebLink(
        IStatusTracker statusTracker,
        IHubContext<NotificationHub> notificationHub,
        INotificationProcessor notificationProcessor,
        ILinkingManager linkingManager,
        ITimeProvider timeProvider,
        ITenantDatabaseLocator dbLocator,
        IPanelStateManager panelStateManager)
    {
        _statusTracker = statusTracker;
        _notificationHub = notificationHub;
        _notificationProcessor = notificationProcessor;
        _linkingManager = linkingManager;
        _timeProvider = timeProvider;
        _dbLocator = dbLocator;
        _panelStateManager = panelStateManager;
    }

    /// <summary>
    /// The message goes to two groups, for example "tenant::{tenantId}::partition::5" and
    /// "tenant::{tenantId}::customer::12", so clients in either group receive it.
    /// </summary>
    public async Task PanelConnected(
        Guid tenantId,
        int alarmPanelId,
        int partitionId,
        int customerId,
        string integrationId) =>
        await _notificationHub.Clients
            .Groups($"tenant::{tenantId}::" + $"partition::{partitionId}", $"tenant::{tenantId}::" + $"customer::{customerId}")
            .SendAsync("alarm-connected", integrationId, alarmPanelId);

    /// <summary>
    /// Same two groups as PanelConnected, with the event name "alarm-disconnected".
    /// </summary>
    public async Task PanelDisconnected(
        Guid tenantId,
        int alarmPanelId,
        int partitionId,
        int customerId,
        string integrationId) =>
        await _notificationHub.Clients
            .Groups($"tenant::{tenantId}::" + $"partition::{partitionId}", $"tenant::{tenantId}::" + $"customer::{customerId}")
            .SendAsync("alarm-disconnected", integrationId, alarmPanelId);

    /// <summary>
    /// The local timestamp comes from converting the event's UTC time with the server's own time
    /// zone. The single state value is wrapped in a one-element array.
    /// </summary>
    public async Task ProcessNotification(Guid tenantId, int partitionId, int customerId, AlarmEvent alarmEvent) {
        var notification = new CreateNotificationContext(customerId, partitionId,
                alarmEvent.UTCTime, alarmEvent.UTCTime.ToLocalTime(), alarmEvent.StateId)
            .WithStateVal(new object[] { alarmEvent.StateVal });

        // The panel relationship is always added; the partition and zone relationships are added
        // only when the event carries those ids.
        notification.Relationships.Add(typeof(AlarmPanel), alarmEvent.AlarmPanelId);
        if(alarmEvent.AlarmPartitionId.HasValue) notification.Relationships.Add(typeof(AlarmPartition), alarmEvent.AlarmPartitionId.Value);
        if(alarmEvent.AlarmZoneId.HasValue) notification.Relationships.Add(typeof(AlarmZone), alarmEvent.AlarmZoneId.Value);

        await _notificationProcessor.Process(tenantId, notification.Finalize());
    }

    /// <summary>
    /// Keypad text goes only to the virtual keypad group for that one panel, not to any partition
    /// or customer group.
    /// </summary>
    public async Task UpdateKeypadText(Guid tenantId, int alarmPanelId, string keypadText) =>
        await _notificationHub.Clients
            .Groups($"tenant::{tenantId}::" + $"virtualKeypad::{alarmPanelId}")
            .SendAsync("keypad-displaying", keypadText);

    /// <summary>
    /// The panel's Site is loaded with it because the customer and partition ids passed to the
    /// linking manager come from the site. A missing or soft-deleted panel ends the call without
    /// triggering anything.
    /// </summary>
    public async Task TriggerAlarmPanel(Guid tenantId, int alarmPanelId, AlarmPanelTriggers trigger) {
        var db = await _dbLocator.LocateDatabase(tenantId);

        var alarmPanel = await db.AlarmPanels
            .Include(e => e.Site)
            .FilterSoftDeleted()
            .Where(e => e.Id == alarmPanelId)
            .FirstOrDefaultAsync();

        if(alarmPanel is null) return;

        await _linkingManager.TriggerAlarmPanel(tenantId,
            alarmPanel.Site.CustomerId, alarmPanel.Site.PartitionId,
            alarmPanel.Site, alarmPanel, trigger);
    }

    public async Task TriggerAlarmPartition(Guid tenantId, int alarmPanelId, int alarmPartitionId, AlarmPartitionTriggers trigger, AlarmSource[] sources) {
        var db = await _dbLocator.LocateDatabase(tenantId);

        // Both include chains are needed: the site is read from the partition's panel, and each
        // door's ParentPanel is used below to group the doors by controller.
        var alarmPartition = await db.AlarmPartitions
            .Include(e => e.AlarmPanel)
                .ThenInclude(e => e.Site)
            .Include(e => e.Doors)
                .ThenInclude(e => e.ParentPanel)
            .FilterSoftDeleted()
            .Where(e => e.Id == alarmPartitionId)
            .FirstOrDefaultAsync();

        if(alarmPartition is null) return;

        var site = alarmPartition.AlarmPanel.Site;
        await _linkingManager.TriggerAlarmPartition(tenantId,
            site.CustomerId, site.PartitionId,
            site, alarmPartition, trigger, sources);

        // Each controller gets one command that covers all of its doors in this partition.
        var panelMapping = alarmPartition.Doors
            .GroupBy(d => d.ParentPanel)
            .ToDictionary(e => e.Key, e => e.ToList());

        foreach(var panelGroup in panelMapping) {
            // Engage-Gateway controllers never receive an IxroViamand.
            if(panelGroup.Key.PanelModel == "Engage-Gateway") continue;

            // A controller that the panel state manager cannot find is skipped, with no retry.
            var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, panelGroup.Key.PanelMacAddress);
            if(panel == null) {
                continue;
            }

            // Each physical door sets the bit at its index on the panel. For example, physical
            // doors at indexes 0 and 3 give 1 + 8 = 9. A physical door with a null IndexOnPanel
            // throws InvalidOperationException at the Value access.
            var doorFlagVal = 0;
            foreach(var door in panelGroup.Value)
            { 
                if(door.DoorType != DoorType.Physical) continue;
                doorFlagVal += 1 << door.IndexOnPanel!.Value;
            }
            
            // The boolean is true for every trigger except Disarm.
            await panel.Send(new IxroViamand(
                (uint)panelGroup.Key.Id,
                trigger != AlarmPartitionTriggers.Disarm,
                (DoorFlag)doorFlagVal));
        }
    }

    /// <summary>
    /// Works like TriggerAlarmPanel: the zone is loaded with its panel's site, a missing or
    /// soft-deleted zone returns silently, and the site supplies the customer and partition ids.
    /// </summary>
    public async Task TriggerAlarmZone(Guid tenantId, int alarmPanelId, int alarmZoneId, AlarmZoneTriggers trigger, AlarmSource[] sources) {
        var db = await _dbLocator.LocateDatabase(tenantId);

        var alarmZone = await db.AlarmZones
            .Include(e => e.AlarmPanel)
                .ThenInclude(e => e.Site)
            .FilterSoftDeleted()
            .Where(e => e.Id == alarmZoneId)
            .FirstOrDefaultAsync();

        if(alarmZone is null) return;

        await _linkingManager.TriggerAlarmZone(tenantId,
            alarmZone.AlarmPanel.Site.CustomerId, alarmZone.AlarmPanel.Site.PartitionId,
            alarmZone.AlarmPanel.Site, alarmZone, trigger, sources);
    }

    public async Task UpdatePanelStatus(
        Guid tenantId,
        int alarmPanelId,
        int partitionId,
        string integrationId,
        Dictionary<string, string> state) {

        // The factory runs only when the tracker has no entity for this panel, and it creates one
        // with type Unknown. Each reported key/value pair is then applied in turn.
        var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, _ => new AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.Unknown.ToString(), _timeProvider));

        foreach(var stat in state) status.UpdateState(stat.Key, stat.Value);
    }

    public async Task UpdatePartitionStatus(
        Guid tenantId,
        int alarmPanelId,
        int partitionId,
        string integrationId,
        int partitionIndex,
        Dictionary<string, string> state) {
        
        var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, _ => new AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.Unknown.ToString(), _timeProvider));
        // The panel entity is created first if needed, so a partition report that arrives before
        // any panel report still has a parent. The child is keyed by partitionIndex.
        var partitionStatus = status.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmPartition, partitionIndex);

        foreach(var stat in state) partitionStatus.UpdateState(stat.Key, stat.Value);
    }

    public async Task UpdateZoneStatus(
        Guid tenantId,
        int alarmPanelId,
        int partitionId,
        string integrationId,
        int zoneIndex,
        Dictionary<string, string> state) {

        var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.AlarmPanel, alarmPanelId, _ => new AlarmPanelStatusEntity(tenantId, alarmPanelId, partitionId, integrationId, AlarmPanelType.Unknown.ToString(), _timeProvider));
        // Zones are stored as AlarmZone children of the panel entity, keyed by zoneIndex.
        var partitionStatus = status.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmZone, zoneIndex);

        foreach(var stat in state) partitionStatus.UpdateState(stat.Key, stat.Value);
    }
}
