/*
 * Serves the paged status lists for doors, elevators with their floors, inputs, outputs, alarm
 * partitions and alarm zones. Each endpoint starts from the panels or alarm panels of non-deleted
 * sites that the session may view. It flattens their children into device rows that carry the
 * parent's site, partition and panel ids, then applies the filter text and the optional route
 * scope. The non-alarm lists also filter by tracker health, and the input and output lists by
 * type. The query then goes to PaginateStatusAsync with the record builder for its category.
 * Health comes from the tenant's status tracker through GetEntitiesByHealth, so the same rows can
 * match differently as live state changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.Lang;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebServices;
using System.Threading;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    /// <summary>
    /// The door, elevator, input, output and alarm lists of the status pages. Their rows are projected from the panels
    /// the session may view (the status rows of StatusDevice.cs), and each page row is built by the record builders of
    /// StatusService.IOStatusRecords.cs and .AlarmDoorElevatorRecords.cs; the constructor, the definition, the panel list and the paging are StatusService.cs,
    /// .PaginateStatus.cs and .PanelStatus.cs.
    /// </summary>
    public partial class StatusService : SydeRo
    {
        /// <summary>
        /// The panels and the alarm panels of sites not deleted that the session may view the status of.
        /// </summary>
        private static IQueryable<HardwarePanel> StatusPanels(MainDatabaseContext db, IAdminSession session) =>
            db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Status);

        /// <summary>
        /// Unlike StatusPanels, the permission filter here gets explicit selectors: the partition
        /// is taken from the alarm panel's site and the actor id is the alarm panel's own id.
        /// </summary>
        private static IQueryable<AlarmPanel> StatusAlarmPanels(MainDatabaseContext db, IAdminSession session) =>
            db.Sites.FilterSoftDeleted().SelectMany(a => a.AlarmPanels).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Status);

        /// <summary>
        /// Door status has one route per optional scope, and only the route's own id is bound. The
        /// door states shown are those the panel's session keeps for the door.
        /// </summary>
        [HttpGet("/api/Status/Doors")]
        [HttpGet("/api/Status/Doors/BySite/{SiteId}")]
        [HttpGet("/api/Status/Doors/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Doors/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryDoorStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<DoorStatusRecord> request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            // The using declaration keeps the context open until the method returns, which is
            // after the awaited paging call has run the query; the query is only composed before
            // that point.
            using var db = await GetDb();
            // One row per non-deleted door of each permitted panel, with site, partition and MAC
            // identifier copied from the panel. ParentId is the panel id. The type checks run in
            // order and the first match wins, so a door that is none of the three listed classes
            // reads "Managed". Cameras is the number of associations on the door.
            var query = StatusPanels(db, session).SelectMany(p => p.Doors.Where(d => d.DeletedOn == null), (p, d) => new DoorStatusDevice
            {
                Id = d.Id, Category = StatusEntityCategory.Door, Name = d.Name, Description = d.Description,
                Type = d is SchlageLock ? "SchlageLock" : d is UnmanagedDoor ? "Unmanaged" : d is MonitoredDoor ? "Monitored" : "Managed",
                PartitionId = p.PartitionId, PartitionName = p.Partition.Name, SiteId = p.SiteId, SiteName = p.Site.Name, Identifier = p.PanelMacAddress,
                ParentId = p.Id, PanelType = p.PanelModel, IndexOnPanel = d.IndexOnPanel, Cameras = d.Associations.Count()
            }).OptionalFilter(request.Filter);
            // Each route template binds at most one of these ids. The plain route binds none and
            // spans every permitted panel, and any bound id only narrows rows the session may
            // already see.
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.ParentId == panelId);

            // GetEntitiesByHealth returns the complement set for every status but Healthy. For
            // example, with door 5 Healthy, 6 Warning, 7 Critical and 8 not tracked, Warning gives
            // the set {5, 7}. The negated check below then keeps rows 6 and 8, so an untracked
            // door passes every non-Healthy filter.
            if (request.Health != null)
            {
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Door, request.Health).Select(e => e.EntityId);

                // Only Healthy is a positive match against its set, so an untracked door is left
                // out of the Healthy list.
                if (request.Health == HealthStatus.Healthy)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            // Paging runs the query, and each row on the page is turned into a record by
            // GetDoorStatusRecord using the same session.
            return await PaginateStatusAsync(session, query, request, e => GetDoorStatusRecord(session, e), ct);
        }

        [HttpGet("/api/Status/Elevators")]
        [HttpGet("/api/Status/Elevators/BySite/{SiteId}")]
        [HttpGet("/api/Status/Elevators/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Elevators/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryElevatorStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<ElevatorStatusRecord> request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // OfType keeps only elevator panels. The elevator row's Type is the panel model and
            // its ParentId the panel id. Each nested floor instead takes the elevator id as
            // ParentId and inherits site, partition and identifier from the panel. Floors travel
            // inside their elevator row and are not paged or filtered on their own.
            var query = StatusPanels(db, session).OfType<ElevatorPanel>().SelectMany(p => p.Elevators.Where(el => el.DeletedOn == null), (p, el) => new ElevatorStatusDevice
            {
                Id = el.Id, Category = StatusEntityCategory.Elevator, Name = el.Name, Description = el.Description, Type = p.PanelModel,
                PartitionId = p.PartitionId, PartitionName = p.Partition.Name, SiteId = p.SiteId, SiteName = p.Site.Name, Identifier = p.PanelMacAddress,
                ParentId = p.Id, Cameras = el.Associations.Count(),
                Floors = el.Floors.Select(f => new FloorStatusDevice
                {
                    Id = f.Id, Category = StatusEntityCategory.Floor, Name = f.Name, Description = f.Description, PartitionId = p.PartitionId, SiteId = p.SiteId,
                    Identifier = p.PanelMacAddress, ParentId = el.Id, RelayIndex = f.RelayIndex, ExpanderIndex = f.ExpanderIndex, FloorNumber = f.FloorNumber
                }).ToList()
            }).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.ParentId == panelId);

            // Health is read for the Elevator category only, so a floor's own health never adds or
            // removes its elevator.
            if (request.Health != null)
            {
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Elevator, request.Health).Select(e => e.EntityId);

                if (request.Health == HealthStatus.Healthy)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            return await PaginateStatusAsync(session, query, request, e => GetElevatorStatusRecord(session, e), ct);
        }

        [HttpGet("/api/Status/Inputs")]
        [HttpGet("/api/Status/Inputs/BySite/{SiteId}")]
        [HttpGet("/api/Status/Inputs/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Inputs/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryInputStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] InputStatusPagedRequest request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // One row per input configuration item of each permitted panel, with Type set to the
            // panel model. Function is the usage value as text, and DoorIndex and SoftwareInput
            // are copied for the record builder.
            var query = StatusPanels(db, session).SelectMany(p => p.InputConfigurationItems, (p, i) => new IOStatusDevice
            {
                Id = i.Id, Category = StatusEntityCategory.Input, Name = i.Name, Type = p.PanelModel,
                PartitionId = p.PartitionId, PartitionName = p.Partition.Name, SiteId = p.SiteId, SiteName = p.Site.Name, Identifier = p.PanelMacAddress,
                ParentId = p.Id, IndexOnPanel = i.IndexOnPanel, Function = i.InputUsageVal.ToString(), DoorIndex = i.DoorIndex, SoftwareInput = i.SoftwareInput
            }).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.ParentId == panelId);

            if (request.Health != null)
            {
                // The same complement-set logic as the door list, read against the Input category,
                // so untracked inputs appear under any non-Healthy filter.
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Input, request.Health).Select(e => e.EntityId);

                if (request.Health == HealthStatus.Healthy)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            // Type matches exactly, and an empty string means no type filter.
            if (!string.IsNullOrEmpty(request.Type))
                query = query.Where(e => e.Type == request.Type);

            // GetInputStatusRecord builds each row of the requested page.
            return await PaginateStatusAsync(session, query, request, e => GetInputStatusRecord(session, e), ct);
        }

        [HttpGet("/api/Status/Outputs")]
        [HttpGet("/api/Status/Outputs/BySite/{SiteId}")]
        [HttpGet("/api/Status/Outputs/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Outputs/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryOutputStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] OutputStatusPagedRequest request, CancellationToken ct = default(CancellationToken))
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Built like the input rows, but from relay configuration items with the relay usage
            // as Function and no software-input flag.
            var query = StatusPanels(db, session).SelectMany(p => p.RelayConfigurationItems, (p, r) => new IOStatusDevice
            {
                Id = r.Id, Category = StatusEntityCategory.Output, Name = r.Name, Type = p.PanelModel,
                PartitionId = p.PartitionId, PartitionName = p.Partition.Name, SiteId = p.SiteId, SiteName = p.Site.Name, Identifier = p.PanelMacAddress,
                ParentId = p.Id, IndexOnPanel = r.IndexOnPanel, Function = r.RelayUsageVal.ToString(), DoorIndex = r.DoorIndex
            }).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.ParentId == panelId);

            if (request.Health != null)
            {
                var health = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Output, request.Health).Select(e => e.EntityId);

                if (request.Health == HealthStatus.Healthy)
                    query = query.Where(e => health.Contains(e.Id));
                else
                    query = query.Where(e => !health.Contains(e.Id));
            }

            // Type on these rows is the panel model, so this filter selects outputs of panels
            // whose model text equals the requested value exactly.
            if (!string.IsNullOrEmpty(request.Type))
                query = query.Where(e => e.Type == request.Type);

            // GetOutputStatusRecord builds each row of the requested page.
            return await PaginateStatusAsync(session, query, request, e => GetOutputStatusRecord(session, e), ct);
        }

        /// <summary>
        /// Alarm partition and zone queries have no health or online filter, so request.Health is
        /// ignored here.
        /// </summary>
        [HttpGet("/api/Status/AlarmPartitions")]
        [HttpGet("/api/Status/AlarmPartitions/BySite/{SiteId}")]
        [HttpGet("/api/Status/AlarmPartitions/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/AlarmPartitions/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryAlarmPartitionStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<AlarmPartitionStatusRecord> request, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // One row per non-deleted alarm partition of each permitted alarm panel. Type is the
            // alarm panel's type name and Identifier its integration id. IndexOnPanel carries the
            // partition's system index. PartitionId and PartitionName describe the site's
            // partition, not the alarm partition itself.
            var query = StatusAlarmPanels(db, session).SelectMany(a => a.AlarmPartitions.Where(x => x.DeletedOn == null), (a, x) => new AlarmDevice
            {
                Id = x.Id, Category = StatusEntityCategory.AlarmPartition, Name = x.Name, Type = a.Type.ToString(),
                PartitionId = a.Site.PartitionId, PartitionName = a.Site.Partition.Name, SiteId = a.SiteId, SiteName = a.Site.Name, Identifier = a.IntegrationId,
                ParentId = a.Id, IndexOnPanel = x.SystemIndex
            }).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            // This compares the site's partition, so ByPartition/{PartitionId} expects a site
            // partition id, not an alarm partition id.
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            // ParentId is the alarm panel id here, so ByPanel selects by alarm panel rather than
            // hardware panel.
            if (panelId != null)
                query = query.Where(e => e.ParentId == panelId);

            // GetAlarmPartitionStatusRecord builds each row of the requested page.
            return await PaginateStatusAsync(session, query, request, e => GetAlarmPartitionStatusRecord(session, e), ct);
        }

        /// <summary>
        /// Zones reuse the alarm partition record type but read the AlarmZone category and the zone
        /// state.
        /// </summary>
        [HttpGet("/api/Status/AlarmZones")]
        [HttpGet("/api/Status/AlarmZones/BySite/{SiteId}")]
        [HttpGet("/api/Status/AlarmZones/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/AlarmZones/ByPanel/{PanelId}")]
        public async Task<IActionResult> QueryAlarmZoneStatus([FromRoute] int? siteId, [FromRoute] int? partitionId, [FromRoute] int? panelId, [FromQuery] StatusPagedRequest<AlarmPartitionStatusRecord> request, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Zones are projected exactly like alarm partitions, from the alarm panel's
            // non-deleted zones, with their system index as IndexOnPanel.
            var query = StatusAlarmPanels(db, session).SelectMany(a => a.AlarmZones.Where(x => x.DeletedOn == null), (a, x) => new AlarmDevice
            {
                Id = x.Id, Category = StatusEntityCategory.AlarmZone, Name = x.Name, Type = a.Type.ToString(),
                PartitionId = a.Site.PartitionId, PartitionName = a.Site.Partition.Name, SiteId = a.SiteId, SiteName = a.Site.Name, Identifier = a.IntegrationId,
                ParentId = a.Id, IndexOnPanel = x.SystemIndex
            }).OptionalFilter(request.Filter);
            if (siteId != null)
                query = query.Where(e => e.SiteId == siteId);
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);
            if (panelId != null)
                query = query.Where(e => e.ParentId == panelId);

            // The zone builder fills the shared partition record type for each row of the page.
            return await PaginateStatusAsync(session, query, request, e => GetAlarmZoneStatusRecord(session, e), ct);
        }
    }
}
