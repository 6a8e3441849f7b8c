/*
 * Turns a live connection's request to watch access-control items into membership of SignalR
 * groups. Each subscribe method opens a DI scope for that call and locates the tenant's database.
 * It queries only items that are not soft-deleted and that the session's administrator may see,
 * then turns each into a status key string. The keys go into a SignalRStatusSubscription, which is
 * recorded on the connection, and each key is joined as a hub group prefixed with the tenant id.
 * Renew and UnsubscribeAsync find that subscription again by the Guid the subscribe methods
 * return.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.RealTime
{
    /// <summary>
    /// Holds no per-connection state of its own; every subscription lives on the
    /// IRealtimeConnection passed in, so one instance can serve all connections.
    /// </summary>
    public class SignalRStatusSubscriber : IRealtimeStatusSubscriber
    {
        /// <summary>
        /// Used to open a new scope per call, so the tenant locator and the context it returns live
        /// only for that call.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Lets code outside a hub method add and remove a connection id from named groups.
        /// </summary>
        private readonly IHubContext<NotificationHub> _hubContext;

        public SignalRStatusSubscriber(IServiceScopeFactory serviceScopeFactory, IHubContext<NotificationHub> hubContext)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _hubContext = hubContext;
        }

        /// <summary>
        /// Maps the requested ids of one category to status keys, keeping only items that pass the
        /// soft-delete and permission filters. Unknown, hidden or deleted ids are dropped without
        /// error. An empty id list or a category with no case here still creates and records an
        /// empty subscription and returns its id.
        /// </summary>
        public async Task<Guid> SubscribeToDevicesAsync(IRealtimeConnection connection, StatusEntityCategory category, IEnumerable<int> ids)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            // Both the scope and the context are disposed when the method returns, after the hub
            // groups have been joined.
            using var ctx = await locator.LocateDatabase(connection.Session.TenantId);

            var groups = new List<string>();

            switch (category)
            {
                case StatusEntityCategory.Panel:
                    // Panel keys are the bare MAC address, with no category prefix.
                    groups.AddRange(await ctx.Panels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Panels, Permissions.View_Status)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => e.PanelMacAddress)
                        .ToListAsync());
                    break;
                case StatusEntityCategory.Door:
                    // The switch runs in memory after ToListAsync, because a C# switch expression
                    // cannot appear inside an expression tree. Managed and Unmanaged keys use
                    // IndexOnPanel, Monitored uses Id + 64 (Id 5 gives
                    // "MonitoredDoor::69"), and the other named types use Id. Any other type uses
                    // its enum name and index. SubscribeToPanelsAsync builds the same keys, so
                    // both paths must be changed together.
                    groups.AddRange((await ctx.AllDoors
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<DoorBase, HardwarePanel>(connection.Session.AdminSession, Permissions.View_Doors, Permissions.View_Status)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => new { e.Id, MacAddress = e.ParentPanel.PanelMacAddress, Type = e.DoorType, Index = e.IndexOnPanel })
                        .ToListAsync()).Select(e => e.Type switch
                        {
                            DoorType.Managed => $"{e.MacAddress}::Door::{e.Index}",
                            DoorType.Unmanaged => $"{e.MacAddress}::UnmanagedDoor::{e.Index}",
                            DoorType.Monitored => $"{e.MacAddress}::MonitoredDoor::{e.Id + 64}",
                            DoorType.SchlageLock => $"{e.MacAddress}::SchlageLockset::{e.Id}",
                            DoorType.AssaLock => $"{e.MacAddress}::AssaLockset::{e.Id}",
                            DoorType.EvoSaffire => $"{e.MacAddress}::EvoSaffire::{e.Id}",
                            DoorType.TorneTra => $"{e.MacAddress}::TorneTra::{e.Id}",
                            DoorType.LocksetIntegration => $"{e.MacAddress}::LocksetIntegration::{e.Id}",
                            _ => $"{e.MacAddress}::{e.Type}::{e.Index}"
                        }));
                    break;
                case StatusEntityCategory.Input:
                    // Input indexes depend on the parent panel's model. For "PRS-Door-Master" and
                    // its OSDP variant, IndexOnPanel 3 becomes Input::67. For "PRS-IO-Master" and
                    // "POE-IO-64" it stays 3. For any other model it becomes 2. The permission
                    // check is on the owning panel, not the input.
                    groups.AddRange((await ctx.Panels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Panels, Permissions.View_Status)
                        .SelectMany(e => e.InputConfigurationItems)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => new { MacAddress = e.ParentPanel.PanelMacAddress, e.ParentPanel.PanelModel, Index = e.ParentPanel.PanelModel == "PRS-Door-Master" || e.ParentPanel.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : (e.ParentPanel.PanelModel == "PRS-IO-Master" || e.ParentPanel.PanelModel == "POE-IO-64" ? e.IndexOnPanel : e.IndexOnPanel - 1) })
                        .ToListAsync())
                        .Select(e => $"{e.MacAddress}::Input::{e.Index}"));
                    break;
                case StatusEntityCategory.Output:
                    // Output indexes get + 64 only on the two Door-Master models; every other
                    // model keeps IndexOnPanel as is.
                    groups.AddRange((await ctx.Panels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Panels, Permissions.View_Status)
                        .SelectMany(e => e.RelayConfigurationItems)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => new { MacAddress = e.ParentPanel.PanelMacAddress, Index = e.ParentPanel.PanelModel == "PRS-Door-Master" || e.ParentPanel.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : e.IndexOnPanel })
                        .ToListAsync())
                        .Select(e => $"{e.MacAddress}::Output::{e.Index}"));
                    break;
                case StatusEntityCategory.Floor:
                    // The ids are matched against each floor's own Id, the Id that the status
                    // records report for floors. Soft-delete filtering is applied at
                    // the panel, elevator and floor levels in turn. The key index is
                    // (ExpanderIndex - 1) * 8 + (RelayIndex - 1); expander 2, relay 3 gives
                    // Floor::10, and expander 1, relay 1 gives Floor::0.
                    groups.AddRange((await ctx.Panels
                        .FilterSoftDeleted()
                        .OfType<ElevatorPanel>()
                        .SelectMany(e => e.Elevators)
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<Elevator, ElevatorPanel>(connection.Session.AdminSession, Permissions.View_Elevators, Permissions.View_Status)
                        .SelectMany(e => e.Floors)
                        .FilterSoftDeleted()
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => new { MacAddress = e.Parent.ParentPanel.PanelMacAddress, e.ExpanderIndex, e.RelayIndex })
                        .ToListAsync())
                        .Select(e => $"{e.MacAddress}::Floor::{(e.ExpanderIndex-1)*8 + (e.RelayIndex-1)}"));
                    break;
                case StatusEntityCategory.AlarmPanel:
                    // Alarm panel keys are the IntegrationId value itself. Permission is checked
                    // through the panel's site partition.
                    groups.AddRange(await ctx.RENBELIXAlarmPanels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, e => e.Site.PartitionId, e => e.Id, Permissions.View_AlarmPartitions, Permissions.View_Status)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => e.IntegrationId)
                        .ToListAsync());
                    break;
                case StatusEntityCategory.AlarmPartition:
                    // Partition keys start with the alarm panel's database Id rather than its
                    // IntegrationId, followed by the partition's SystemIndex.
                    groups.AddRange((await ctx.RENBELIXAlarmPanels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, e => e.Site.PartitionId, e => e.Id, Permissions.View_AlarmPartitions, Permissions.View_Status)
                        .SelectMany(e => e.AlarmPartitions)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => new { Id = e.AlarmPanel.Id, Index = e.SystemIndex })
                        .ToListAsync()).Select(e => $"{e.Id}::AlarmPartition::{e.Index}"));
                    break;
                case StatusEntityCategory.AlarmZone:
                    // Zone keys follow the same pattern as partitions: the alarm panel Id and the
                    // zone's SystemIndex.
                    groups.AddRange((await ctx.RENBELIXAlarmPanels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, e => e.Site.PartitionId, e => e.Id, Permissions.View_AlarmPartitions, Permissions.View_Status)
                        .SelectMany(e => e.AlarmZones)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => new { Id = e.AlarmPanel.Id, Index = e.SystemIndex })
                        .ToListAsync()).Select(e => $"{e.Id}::AlarmZone::{e.Index}"));
                    break;
                case StatusEntityCategory.Camera:
                    // Permitted camera ids are loaded first so the profile query below only
                    // considers cameras that passed the permission check.
                    var cameras = await ctx.LocalCameras
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, e => e.PartitionId, e => e.Id, Permissions.View_Cameras, Permissions.View_Status)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => e.Id)
                        .ToListAsync();
                    // Only enabled, not soft-deleted profiles of those cameras are added. The
                    // in-memory id list becomes a Contains filter in the query. A profile key
                    // starts with the camera id, unlike the "Camera::" keys.
                    var profiles = await ctx.CameraProfiles
                        .FilterSoftDeleted()
                        .Where(e => e.Enable && cameras.Contains(e.CameraId))
                        .Select(e => e.CameraId + "::CameraProfile::" + e.Id)
                        .ToListAsync();
                    groups.AddRange(cameras.Select(e => $"Camera::{e}"));
                    groups.AddRange(profiles);
                    break;
                case StatusEntityCategory.CameraIntegrator:
                    groups.AddRange((await ctx.CameraIntegrators
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, e => e.PartitionId, e => e.Id, Permissions.View_Cameras, Permissions.View_Status)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => e.Id)
                        .ToListAsync()).Select(e => "CameraIntegrator::" + e));
                    break;
                case StatusEntityCategory.BiometricIntegrator:
                    // Biometric integrator keys are just the id as text, with no prefix.
                    groups.AddRange(await ctx.BiometricIntegrators
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Biometric_Integration, Permissions.View_Status)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => $"{e.Id}")
                        .ToListAsync());
                    break;
                case StatusEntityCategory.BiometricReader:
                    // The ids are compared with each device's BiometricIntegratorId, so a
                    // requested integrator id subscribes to all of its devices. Each key pairs the
                    // integrator id with the device's DeviceId.
                    groups.AddRange((await ctx.BiometricIntegrators
                        .FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Biometric_Integration, Permissions.View_Status)
                        .SelectMany(e => e.Devices)
                        .Where(e => ids.Contains(e.BiometricIntegratorId))
                        .Select(e => new { Id = e.DeviceId, integratorId = e.BiometricIntegratorId })
                        .ToListAsync())
                       .Select(e => $"{e.integratorId}::BioReader::{e.Id}"));
                    break;
                case StatusEntityCategory.Intercom:
                    // Intercom permission is resolved through the integration's recording server
                    // partition.
                    groups.AddRange((await ctx.Intercoms.FilterSoftDeleted()
                        .FilterActorByPermission(connection.Session.AdminSession, e=>e.Integration.RecordingServer.PartitionId, e=>e.Id, Permissions.View_Intercoms, Permissions.View_Status)
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => e.Id)
                        .ToListAsync()).Select(e => "Intercom::" + e));
                    break;
                case StatusEntityCategory.User:
                    // Partitions are first bound to the admin's customer. Permission is then
                    // checked on each partition-user link using only canViewUser, without the
                    // watch-over-all alternative. A user linked to several visible partitions
                    // appears once per link, and Distinct collapses these to one key.
                    groups.AddRange((await ctx.Partitions.BindCustomer(connection.Session.AdminSession.CustomerId).FilterSoftDeleted()
                        .SelectMany(e => e.Users)
                        .FilterActorByPermission(connection.Session.AdminSession, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                        .Select(e => e.User)
                        .FilterSoftDeleted()
                        .Where(e => ids.Contains(e.Id))
                        .Select(e => e.Id).Distinct()
                        .ToListAsync()).Select(e => "User::" + e));
                    break;
            }

            // The subscription is recorded on the connection before the groups are joined;
            // UnsubscribeAsync later removes exactly the groups that RemoveSubscription returns
            // for it.
            var subscription = new SignalRStatusSubscription(groups);
            connection.TryAddSubscription(subscription);
            foreach (var group in subscription.GroupIds)
                await _hubContext.Groups.AddToGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");
            return subscription.Id;
        }

        /// <summary>
        /// Subscribes to the given panels and to the doors, floors, inputs and outputs on them.
        /// Each kind is permission-filtered separately, so a visible panel can still contribute
        /// only some of its children. MAC addresses that are unknown, deleted or not visible give
        /// no keys.
        /// </summary>
        public async Task<Guid> SubscribeToPanelsAsync(IRealtimeConnection connection, IEnumerable<string> macAddresses, bool sendStatus = true)
        {

            using var scope = _serviceScopeFactory.CreateScope();
            var locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var ctx = await locator.LocateDatabase(connection.Session.TenantId);
            var groups = new List<string>();

            // Whole panel entities are loaded here, because both their MAC addresses and their ids
            // are needed below.
            var panels = await ctx.Panels
                .FilterSoftDeleted()
                .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Panels, Permissions.View_Status)
                .Where(e => macAddresses.Contains(e.PanelMacAddress))
                .ToListAsync();
            groups.AddRange(panels.Select(e => e.PanelMacAddress).ToList());
            // Later queries are limited to these ids, so child items of panels that failed the
            // permission check are never included.
            var panelIds = panels.Select(e => e.Id).ToArray();

            var doors = await ctx.AllDoors
                .FilterSoftDeleted()
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(connection.Session.AdminSession, Permissions.View_Doors, Permissions.View_Status)
                .Where(e => panelIds.Contains(e.ParentPanelId))
                .ToListAsync();
            groups.AddRange(doors.Select(e =>
            {
                // First always finds a match, because every door was filtered to a ParentPanelId
                // in panelIds.
                var macAddress = panels.First(f => f.Id == e.ParentPanelId).PanelMacAddress;
                return e.DoorType switch
                {
                    DoorType.Managed => $"{macAddress}::Door::{e.IndexOnPanel}",
                    DoorType.Unmanaged => $"{macAddress}::UnmanagedDoor::{e.IndexOnPanel}",
                    DoorType.Monitored => $"{macAddress}::MonitoredDoor::{e.Id + 64}",
                    DoorType.SchlageLock => $"{macAddress}::SchlageLockset::{e.Id}",
                    DoorType.AssaLock => $"{macAddress}::AssaLockset::{e.Id}",
                    DoorType.EvoSaffire => $"{macAddress}::EvoSaffire::{e.Id}",
                    DoorType.TorneTra => $"{macAddress}::TorneTra::{e.Id}",
                    DoorType.LocksetIntegration => $"{macAddress}::LocksetIntegration::{e.Id}",
                    _ => $"{macAddress}::{e.DoorType}::{e.IndexOnPanel}",
                };
            }));

            // Floors are filtered by elevator permission against the parent panel's partition, and
            // their keys use the same index formula as the Floor case.
            groups.AddRange((await ctx.Elevators
                .FilterSoftDeleted()
                .FilterActorByPermission(connection.Session.AdminSession, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.View_Status)
                .SelectMany(e => e.Floors)
                .FilterSoftDeleted()
                .Where(e => panelIds.Contains(e.Parent.ParentPanelId))
                .Select(e => new { MacAddress = e.Parent.ParentPanel.PanelMacAddress, e.ExpanderIndex, e.RelayIndex })
                .ToListAsync()).Select(e => $"{e.MacAddress}::Floor::{(e.ExpanderIndex - 1) * 8 + (e.RelayIndex - 1)}"));

            // The same model-dependent input index rule as the Input case, applied to all inputs
            // of the selected panels.
            groups.AddRange((await ctx.Panels
                .FilterSoftDeleted()
                .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Panels, Permissions.View_Status)
                .SelectMany(e => e.InputConfigurationItems)
                .Where(e => panelIds.Contains(e.ParentPanelId))
                .Select(e => new { MacAddress = e.ParentPanel.PanelMacAddress, e.ParentPanel.PanelModel, Index = e.ParentPanel.PanelModel == "PRS-Door-Master" || e.ParentPanel.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : (e.ParentPanel.PanelModel == "PRS-IO-Master" || e.ParentPanel.PanelModel=="POE-IO-64"? e.IndexOnPanel : e.IndexOnPanel - 1) })
                .ToListAsync())
                .Select(e => $"{e.MacAddress}::Input::{e.Index}"));

            // The same output index rule as the Output case, applied to all relays of the selected
            // panels.
            groups.AddRange((await ctx.Panels
                .FilterSoftDeleted()
                .FilterActorByPermission(connection.Session.AdminSession, Permissions.View_Panels, Permissions.View_Status)
                .SelectMany(e => e.RelayConfigurationItems)
                .Where(e => panelIds.Contains(e.ParentPanelId))
                .Select(e => new { MacAddress = e.ParentPanel.PanelMacAddress, Index = e.ParentPanel.PanelModel == "PRS-Door-Master" || e.ParentPanel.PanelModel == "PRS-Door-Master-OSDP" ? e.IndexOnPanel + 64 : e.IndexOnPanel })
                .ToListAsync())
                .Select(e => $"{e.MacAddress}::Output::{e.Index}"));

            var subscription = new SignalRStatusSubscription(groups);
            connection.TryAddSubscription(subscription);
            foreach (var group in subscription.GroupIds)
                await _hubContext.Groups.AddToGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");
            return subscription.Id;
        }

        /// <summary>
        /// The status ids are the group keys themselves, as the emitter sends them.
        /// </summary>
        public async Task<Guid> SubscribeToStatusIdsAsync(IRealtimeConnection connection, IEnumerable<string> statusIds)
        {
            var subscription = new SignalRStatusSubscription(statusIds.ToList());
            connection.TryAddSubscription(subscription);
            foreach (var group in subscription.GroupIds)
                await _hubContext.Groups.AddToGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");
            return subscription.Id;
        }

        /// <summary>
        /// Subscribes to the panels, doors, inputs or outputs whose panel lies in one of the partitions;
        /// other categories give an empty subscription.
        /// </summary>
        public async Task<Guid> SubscribeToPartitionsAsync(IRealtimeConnection connection, StatusEntityCategory category, IEnumerable<int> partitionIds)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            List<int> ids;
            using (var ctx = await locator.LocateDatabase(connection.Session.TenantId))
            {
                var panels = ctx.Panels.FilterSoftDeleted().Where(e => partitionIds.Contains(e.PartitionId));
                ids = category switch
                {
                    StatusEntityCategory.Panel => await panels.Select(e => e.Id).ToListAsync(),
                    StatusEntityCategory.Door => await ctx.AllDoors.FilterSoftDeleted().Where(e => partitionIds.Contains(e.ParentPanel.PartitionId)).Select(e => e.Id).ToListAsync(),
                    StatusEntityCategory.Input => await panels.SelectMany(e => e.InputConfigurationItems).Select(e => e.Id).ToListAsync(),
                    StatusEntityCategory.Output => await panels.SelectMany(e => e.RelayConfigurationItems).Select(e => e.Id).ToListAsync(),
                    _ => new List<int>()
                };
            }
            return await SubscribeToDevicesAsync(connection, category, ids);
        }

        /// <summary>
        /// Only sysadmin sessions get any groups, and only for the Door and User categories, each
        /// as a single "All" key. Every other caller or category still gets an empty subscription
        /// and a valid id. No database access is needed.
        /// </summary>
        public async Task<Guid> SubscribeToTenantAsync(IRealtimeConnection connection, IEnumerable<StatusEntityCategory> categories)
        {
            var groups = new List<string>();
            if (connection.Session.AdminSession.IsSysAdmin)
            {
                if (categories.Contains(StatusEntityCategory.Door))
                    groups.Add($"Door::All");
                if (categories.Contains(StatusEntityCategory.User))
                    groups.Add($"User::All");
            }
            var subscription = new SignalRStatusSubscription(groups);
            connection.TryAddSubscription(subscription);
            foreach (var group in subscription.GroupIds)
                await _hubContext.Groups.AddToGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");
            return subscription.Id;
        }

        /// <summary>
        /// An unknown subscription id is ignored; otherwise the stored subscription's Extend is
        /// called, with no change to group membership.
        /// </summary>
        public void Renew(IRealtimeConnection connection, Guid subscriptionId)
        {
            if (!connection.TryGetSubscription(subscriptionId, out var subscription))
                return;
            subscription.Extend();
        }

        /// <summary>
        /// Returns quietly for an id the connection does not hold. Otherwise the subscription is
        /// removed from the connection, and each group it returns is left using the same
        /// tenant-prefixed name that was used to join it.
        /// </summary>
        public async Task UnsubscribeAsync(IRealtimeConnection connection, Guid subscriptionId)
        {
            if (!connection.TryGetSubscription(subscriptionId, out var subscription))
                return;
            var groups = connection.RemoveSubscription(subscriptionId);
            foreach (var group in groups)
                await _hubContext.Groups.RemoveFromGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");
        }
    }
}
