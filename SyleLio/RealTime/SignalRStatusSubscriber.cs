/*
 * Turns a realtime connection's request to watch device status into SignalR group memberships.
 * Each subscribe method opens a DI scope and locates the database of the connection's tenant. It
 * reads only rows that are not soft-deleted and that the admin session may read and manage
 * communication for, and builds one group key per panel, door, floor, input, output or alarm
 * object, mostly in the form MAC::Kind::index. The keys go into a SignalRStatusSubscription stored
 * on the connection, and each key is joined as a hub group prefixed with the tenant id. Renew and
 * UnsubscribeAsync find that subscription again by the Guid the subscribe call returned.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.RealTime;

/// <summary>
/// Implements IRealtimeStatusSubscriber over the NotificationHub group API; it keeps no
/// per-connection state itself, because subscriptions are stored on the IRealtimeConnection passed
/// to each call.
/// </summary>
public class SignalRStatusSubscriber(IServiceScopeFactory serviceScopeFactory, IHubContext<NotificationHub> hubContext) : IRealtimeStatusSubscriber
{
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private readonly IHubContext<NotificationHub> _hubContext = hubContext;

    public async Task<Guid> SubscribeToPanelsAsync(
        IRealtimeConnection connection,
        IEnumerable<string> macAddresses,
        bool sendStatus = true)
    {
        // The scope owns the services resolved below and is disposed when the method returns; the
        // tenant context declared after it is disposed first, in reverse order of declaration.
        using var scope = _serviceScopeFactory.CreateScope();

        var databaseLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        // The context is chosen at call time from the session's tenant id, so every query below
        // runs against that tenant's database only.
        await using var context = await databaseLocator.LocateDatabase(connection.Session.TenantId);
        var groups = new List<string>();

        // Only panels whose MAC address is in the request, that are not soft-deleted and that pass
        // the permission filter are kept; unknown or forbidden MACs are dropped without error, and
        // an empty request still yields a subscription, just one with no groups.
        var panels = await context.Panels
            .FilterSoftDeleted()
            .FilterActorByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
            .Where(e => macAddresses.Contains(e.PanelMacAddress))
            .ToListAsync();

        // A panel's own status group key is its bare MAC address.
        groups.AddRange(panels.Select(e => e.PanelMacAddress).ToList());
        // Every child query below is limited to these ids, so devices under panels that failed the
        // filter above are never added.
        var panelIds = panels.Select(e => e.Id).ToArray();

        {
            var doors = await context.AllDoors
                .FilterSoftDeleted()
                .FilterDevicesByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                .Where(e => panelIds.Contains(e.ParentPanelId))
                .ToListAsync();

            // The key depends on door type: unmanaged and default doors use IndexOnPanel,
            // monitored doors use the door id plus 64, and Schlage locksets use the door id.
            // Example: a monitored door with id 7 on panel AA gives AA::MonitoredDoor::71. First
            // always finds the parent, because doors were already limited to panelIds.
            var doorGroupNames = doors.Select(e => e.DoorType switch
            {
                DoorType.Unmanaged => $"{panels.First(f => f.Id == e.ParentPanelId).PanelMacAddress}::UnmanagedDoor::{e.IndexOnPanel}",
                DoorType.Monitored => $"{panels.First(f => f.Id == e.ParentPanelId).PanelMacAddress}::MonitoredDoor::{e.Id + 64}",
                DoorType.SchlageLockset => $"{panels.First(f => f.Id == e.ParentPanelId).PanelMacAddress}::SchlageLockset::{e.Id}",
                _ => $"{panels.First(f => f.Id == e.ParentPanelId).PanelMacAddress}::Door::{e.IndexOnPanel}"
            });

            groups.AddRange(doorGroupNames);
        }

        {
            // Elevators are permission-checked through their parent panel's partition and their
            // own id, then flattened to their non-deleted floors on the requested panels; only the
            // three fields needed for the key are fetched.
            var relayNames = await context.Elevators
                .FilterSoftDeleted()
                .FilterActorByPermission(connection.Session.AdminSession, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.Read | Permissions.ManageCommunication)
                .SelectMany(e => e.Floors)
                .FilterSoftDeleted()
                .Where(e => panelIds.Contains(e.Parent.ParentPanelId))
                .Select(e => new
                {
                    e.Parent.ParentPanel.PanelMacAddress,
                    e.ExpanderIndex,
                    e.RelayIndex
                })
                .ToListAsync();

            // Expander and relay indexes are treated as 1-based and turned into a 0-based slot
            // with eight relays per expander. Example: expander 2, relay 3 gives (2-1)*8 + (3-1) =
            // 10.
            var floorNames = relayNames.Select(e => $"{e.PanelMacAddress}::Floor::{(e.ExpanderIndex - 1) * 8 + (e.RelayIndex - 1)}");
            groups.AddRange(floorNames);
        }

        {
            var inputNames = await context.Panels.FilterSoftDeleted()
                .FilterActorByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                .SelectMany(e => e.InputConfigurationItems)
                .Where(e => panelIds.Contains(e.ParentPanelId))
                .Select(e => new
                {
                    e.ParentPanel.PanelMacAddress,
                    e.ParentPanel.PanelModel,
                    e.IndexOnPanel
                })
                .ToListAsync();

            // The input index offset depends on panel model: the two Door-Master models add 64,
            // PRS-IO-Master and POE-IO-64 use IndexOnPanel unchanged, and any other model
            // subtracts 1. Example: index 5 becomes 69, 5 or 4 respectively.
            // SubscribeToDevicesAsync repeats this rule, and the two give the same key for an
            // input only while both copies stay identical.
            var inputNamesTransformed = inputNames.Select(e =>
                $"{e.PanelMacAddress}::Input::{(e.PanelModel == "PRS-Door-Master" || e.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : e.PanelModel == "PRS-IO-Master" || e.PanelModel == "POE-IO-64" ? e.IndexOnPanel : e.IndexOnPanel - 1)}");

            groups.AddRange(inputNamesTransformed);
        }

        {
            var names = await context.Panels.FilterSoftDeleted()
                .FilterActorByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                .SelectMany(e => e.RelayConfigurationItems)
                .Where(e => panelIds.Contains(e.ParentPanelId))
                .Select(e => new
                {
                    e.ParentPanel.PanelMacAddress,
                    e.ParentPanel.PanelModel,
                    e.IndexOnPanel
                })
                .ToListAsync();

            // Outputs offset only the two Door-Master models, by 64; every other model uses
            // IndexOnPanel as is, unlike inputs, which subtract 1 for unlisted models.
            var relayNamesTransformed = names.Select(e => $"{e.PanelMacAddress}::Output::{(e.PanelModel == "PRS-Door-Master" || e.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : e.IndexOnPanel)}");
            groups.AddRange(relayNamesTransformed);
        }

        // The keys for the panels and all their children together form a single subscription with
        // one id.
        var subscription = new SignalRStatusSubscription(groups);

        // Add to the connection
        connection.TryAddSubscription(subscription);
        // The tenant and status prefix keeps identical MAC-based keys from different tenants in
        // separate hub groups; UnsubscribeAsync builds the same prefixed names when leaving.
        foreach (var group in subscription.GroupIds)
            await _hubContext.Groups.AddToGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");

        // The caller must keep this id to renew or cancel the subscription later.
        return subscription.Id;
    }

    /// <summary>
    /// Unlike SubscribeToPanelsAsync, ids are entity ids of a single category, and only that
    /// category's objects are looked up; neither their parent panels nor sibling devices are added.
    /// </summary>
    public async Task<Guid> SubscribeToDevicesAsync(
        IRealtimeConnection connection,
        StatusEntityCategory category,
        IEnumerable<int> ids)
    {
        Guid subscriptionId;

        using var scope = _serviceScopeFactory.CreateScope();

        var databaseLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        await using var context = await databaseLocator.LocateDatabase(connection.Session.TenantId);
        var groups = new List<string>();

        // There is no default branch: a category not listed leaves groups empty, yet a
        // subscription is still created, joined to no groups, and its id returned.
        switch (category)
        {
            // Panels
            case StatusEntityCategory.Panel:
                // Panel ids map to the same bare-MAC keys that SubscribeToPanelsAsync uses, so
                // both paths join the same hub group for a panel.
                var panelNames = await context.Panels.FilterSoftDeleted()
                                .FilterActorByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                                .Where(e => ids.Contains(e.Id))
                                .Select(e => e.PanelMacAddress)
                                .ToListAsync();

                groups.AddRange(panelNames);
                break;

            // Doors
            case StatusEntityCategory.Door:
                // The parent MAC comes from the join in the projection, so no separate panel list
                // is needed to build the key.
                var doors = await context.AllDoors
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                    .Where(e => ids.Contains(e.Id))
                    .Select(e => new
                    {
                        e.Id,
                        MacAddress = e.ParentPanel.PanelMacAddress,
                        Type = e.DoorType,
                        Index = e.IndexOnPanel
                    })
                    .ToListAsync();

                // Same door-type rule as in SubscribeToPanelsAsync; for example a Schlage lockset
                // with id 12 on panel AA gives AA::SchlageLockset::12.
                var doorsNames = doors.Select(e => e.Type switch
                {
                    DoorType.Unmanaged => $"{e.MacAddress}::UnmanagedDoor::{e.Index}",
                    DoorType.Monitored => $"{e.MacAddress}::MonitoredDoor::{e.Id + 64}",
                    DoorType.SchlageLockset => $"{e.MacAddress}::SchlageLockset::{e.Id}",
                    _ => $"{e.MacAddress}::Door::{e.Index}"
                });

                groups.AddRange(doorsNames);
                break;

            // Digital Input
            case StatusEntityCategory.Input:
                // Inputs are reached through their panels so the panel-level soft-delete and
                // permission filters apply; the input's own Id is then matched against the
                // request.
                var inputNames = await context.Panels.FilterSoftDeleted()
                    .FilterActorByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                       .SelectMany(e => e.InputConfigurationItems)
                       .Where(e => ids.Contains(e.Id))
                       .Select(e => new
                       {
                           e.ParentPanel.PanelMacAddress,
                           e.ParentPanel.PanelModel,
                           e.IndexOnPanel
                       })
                       .ToListAsync();

                var inputNamesTransformed = inputNames.Select(e =>
                $"{e.PanelMacAddress}::Input::{(e.PanelModel == "PRS-Door-Master" || e.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : e.PanelModel == "PRS-IO-Master" || e.PanelModel == "POE-IO-64" ? e.IndexOnPanel : e.IndexOnPanel - 1)}");

                groups.AddRange(inputNamesTransformed);
                break;

            // Digital Output
            case StatusEntityCategory.Output:
                var names = await context.Panels.FilterSoftDeleted()
                    .FilterActorByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                        .SelectMany(e => e.RelayConfigurationItems)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => new
                        {
                            e.ParentPanel.PanelMacAddress,
                            e.ParentPanel.PanelModel,
                            e.IndexOnPanel
                        })
                        .ToListAsync();

                var relayNamesTransformed = names.Select(e => $"{e.PanelMacAddress}::Output::{(e.PanelModel == "PRS-Door-Master" || e.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : e.IndexOnPanel)}");

                groups.AddRange(relayNamesTransformed);
                break;

            // Elevator Floor
            case StatusEntityCategory.Floor:
                // Only ElevatorPanel rows have elevators; here the permission check runs on the
                // elevators with FilterDevicesByPermission, and floors are matched by their own
                // id.
                var floorRelayNames = await context.Panels
                    .FilterSoftDeleted()
                    .OfType<ElevatorPanel>()
                    .SelectMany(e => e.Elevators)
                    .FilterSoftDeleted()
                    .FilterDevicesByPermission(connection.Session.AdminSession, Permissions.Read | Permissions.ManageCommunication)
                    .SelectMany(e => e.Floors)
                    .FilterSoftDeleted()
                    .Where(e => ids.Contains(e.Id))
                    .Select(e => new
                    {
                        e.Parent.ParentPanel.PanelMacAddress,
                        e.ExpanderIndex,
                        e.RelayIndex
                    })
                    .ToListAsync();

                // Same slot formula as for panel subscriptions; for example expander 1, relay 1
                // gives slot 0.
                var floorIndexes = floorRelayNames.Select(e => $"{e.PanelMacAddress}::Floor::{((e.ExpanderIndex - 1) * 8) + (e.RelayIndex - 1)}");

                groups.AddRange(floorIndexes);
                break;

            // RENBELIX Panels
            case StatusEntityCategory.AlarmPanel:
                // Alarm panels are permission-checked through their site's partition, and their
                // group key is the IntegrationId rather than a MAC address.
                var panelsNames = await context.RENBELIXAlarmPanels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(connection.Session.AdminSession, e => e.Site.PartitionId, e => e.Id, Permissions.Read | Permissions.ManageCommunication)
                    .Where(e => ids.Contains(e.Id))
                    .Select(e => e.IntegrationId)
                    .ToListAsync();

                groups.AddRange(panelsNames);
                break;

            // RENBELIX Partitions
            case StatusEntityCategory.AlarmPartition:
                // Partition keys use the alarm panel's database id and the partition's
                // SystemIndex, e.g. panel 4 with index 2 gives 4::AlarmPartition::2.
                var partitionsNames = await context.RENBELIXAlarmPanels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(connection.Session.AdminSession, e => e.Site.PartitionId, e => e.Id, Permissions.Read | Permissions.ManageCommunication)
                    .SelectMany(e => e.AlarmPartitions)
                    .Where(e => ids.Contains(e.Id))
                    .Select(e => new
                    {
                        e.AlarmPanel.Id,
                        e.SystemIndex
                    })
                    .ToListAsync();

                var partitionIdentifiers = partitionsNames.Select(e => $"{e.Id}::AlarmPartition::{e.SystemIndex}");

                groups.AddRange(partitionIdentifiers);
                break;

            // RENBELIX Zones
            case StatusEntityCategory.AlarmZone:
                // Zones follow the partition pattern with AlarmZone as the kind, e.g. panel 4,
                // zone index 9 gives 4::AlarmZone::9.
                var zoneNames = await context.RENBELIXAlarmPanels
                    .FilterSoftDeleted()
                    .FilterActorByPermission(connection.Session.AdminSession, e => e.Site.PartitionId, e => e.Id, Permissions.Read | Permissions.ManageCommunication)
                    .SelectMany(e => e.AlarmZones)
                    .Where(e => ids.Contains(e.Id))
                    .Select(e => new
                    {
                        e.AlarmPanel.Id,
                        e.SystemIndex
                    })
                    .ToListAsync();

                var zoneIdentifiers = zoneNames.Select(e => $"{e.Id}::AlarmZone::{e.SystemIndex}");

                groups.AddRange(zoneIdentifiers);
                break;
        }

        // Subscribe
        var subscription = new SignalRStatusSubscription(groups);

        // Add to the connection
        connection.TryAddSubscription(subscription);
        foreach (var group in subscription.GroupIds)
            await _hubContext.Groups.AddToGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");

        subscriptionId = subscription.Id;

        return subscriptionId;
    }

    /// <summary>
    /// Extends an existing subscription through Extend on the stored object; an id the connection
    /// does not hold is ignored and nothing happens.
    /// </summary>
    public void Renew(
        IRealtimeConnection connection,
        Guid subscriptionId)
    {
        if (!connection.TryGetSubscription(subscriptionId, out var subscription))
            return;

        // The null-forgiving operator relies on TryGetSubscription setting the out value whenever
        // it returns true.
        subscription!.Extend();
    }

    public async Task UnsubscribeAsync(
        IRealtimeConnection connection,
        Guid subscriptionId)
    {
        // An id not found on the connection returns at once without touching any hub group.
        if (!connection.TryGetSubscription(subscriptionId, out var subscription))
            return;

        // Remove from the hub groups
        var groups = connection.RemoveSubscription(subscriptionId);
        foreach (var group in groups!)
            await _hubContext.Groups.RemoveFromGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");
    }
}
