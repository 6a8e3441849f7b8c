/*
 * Three PUT endpoints issue override commands to elevator panels: floor overrides, unmanaged door
 * overrides and lockdown overrides. Each one opens a database context and an admin session, then
 * queries the elevator panels of sites that are not soft-deleted. It narrows them by the route
 * siteId, or by ids in the body when there is no siteId, and keeps only actors the session may
 * manage under ManageMagneticLockElevatorFloors. Results are grouped by the panel's
 * PanelMacAddress and handed to _webLink, one admin activity is added per actor according to
 * OverrideType, and after one save the grouped values come back in the response. A validation
 * error is returned, before anything is sent or recorded, when neither a site nor ids are given or
 * when nothing survives the filters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Notifications.MessageGenerator;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// The controller for commands issued directly to a panel
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ProtectorNet.ServiceDescription("Panel Commands Service", "Provides the ability to issue commands directly to a panel")]
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// Overrides the selected floors
        /// </summary>
        /// <param name="siteId">The Id of the managed site containing the Floors</param>
        /// <param name="request">The state of the override request</param>
        /// <returns></returns>
        /// <response code="200">Success</response>
        /// <response code="400">SiteId or List of FloorIds must be provided</response>
        /// <response code="400">At least one floor id must be provided</response>
        /// <response code="401">Unauthorized</response>
        [HttpPut("Site/{siteId?}/Override")]
        public async Task<ActionResult<OverrideFloorResponse>> OverrideFloors(int? siteId, [FromBody] OverrideFloor request)
        {
            // The using declaration disposes the context when the method returns; the session
            // supplies both the permission filter input and the TenantId passed to _webLink.
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            // The include path eager-loads each floor's Parent.ParentPanel, which the later
            // grouping by MAC address and the activity records read from materialized floors.
            IQueryable<ElevatorPanel> panelsQuery = db.Sites
                .Include("Panels.Elevators.Floors.Parent.ParentPanel")
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .FilterSoftDeleted();

            // Despite its name, this dictionary is keyed by panel MAC address, with the matching
            // floors as values.
            Dictionary<string, List<Floor>> actorsBySiteId;

            // When a siteId is in the route, request.FloorIds is ignored and every permitted,
            // non-deleted floor on that site's elevator panels is selected.
            if (siteId.HasValue)
            {
                // Permission is checked per floor using the owning panel's PartitionId and the
                // floor Id.
                var queryFloors = await panelsQuery
                    .Where(a => (int)a.SiteId == siteId)
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Floors)
                    .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e => e.Id, Permissions.ManageMagneticLockElevatorFloors)
                    .FilterSoftDeleted()
                    .ToListAsync().ConfigureAwait(false);

                // Floors are grouped by their panel's MAC address, so floors on two panels give
                // two keys, each holding a list of that panel's floors.
                actorsBySiteId = queryFloors
                    .GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
            {


                // Without a siteId the body must name floors; the error is attached to both SiteId
                // and FloorIds.
                if (request.FloorIds is null || request.FloorIds.Count == 0)
                    return await ReturnValidationError(request,
                        new System.ComponentModel.DataAnnotations.ValidationResult(Validation.SiteOrFloorRequired, new[] { nameof(request.SiteId), nameof(request.FloorIds) }))
                        .ConfigureAwait(false);

                // The ids are copied into an array that the Where below tests with Contains.
                var floorsIds = request.FloorIds.ToArray();

                // Ids that do not exist, are deleted or are not permitted to the session are
                // dropped silently rather than reported.
                var queryFloors = await panelsQuery
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Floors)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e => e.Id, Permissions.ManageMagneticLockElevatorFloors)
                    .Where(a => floorsIds.Contains(a.Id))
                    .FilterSoftDeleted()
                    .ToListAsync()
                    .ConfigureAwait(false);

                actorsBySiteId = queryFloors
                    .GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }


            // An empty result, whether from no matches or no permission, stops the request here,
            // so no command or activity is produced.
            if (actorsBySiteId.Count == 0)
                return await ReturnValidationError(request,
                    new System.ComponentModel.DataAnnotations.ValidationResult(Validation.FloorsRequired))
                    .ConfigureAwait(false);

            // Each floor becomes an output number (ExpanderIndex - 1) * 8 + RelayIndex, so
            // expander 2, relay 3 gives 11, and floors on expander 1 keep their relay index; the
            // numbers are grouped per panel MAC.
            _webLink.OverrideFloors(session.TenantId, session, actorsBySiteId.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList()),
                request.TimeZoneMode, request.OverrideType, request.Minutes);

            // One activity is added per floor, and only the three listed override types add one.
            // Only Timed also records the minutes.
            foreach (var pair in actorsBySiteId)
                foreach (var floor in pair.Value)
                    switch (request.OverrideType)
                    {
                        case OverrideTypes.Lockout:
                            _adminActivityFactory.Create(db, floor.Parent, ActivityType.LockedFloorOverrideRequested, floor, request.TimeZoneMode.ToString());
                            break;
                        case OverrideTypes.Clear:
                            _adminActivityFactory.Create(db, floor.Parent, ActivityType.FloorOverrideClearRequested, floor, request.TimeZoneMode.ToString());
                            break;
                        case OverrideTypes.Timed:
                            _adminActivityFactory.Create(db, floor.Parent, ActivityType.MomentaryFloorOverrideRequested, floor, request.TimeZoneMode.ToString(), request.Minutes.ToString());
                            break;
                    }

            // A single save persists all activities added above, after the command has been passed
            // to _webLink.
            await db.SaveChangesAsync().ConfigureAwait(false);
            // The response repeats the same MAC-to-output-number mapping that was passed to
            // _webLink.
            return new OkObjectResult(new OverrideFloorResponse(request.OverrideType, request.TimeZoneMode, actorsBySiteId.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList())));
        }


        /// <summary>
        /// Overrides the selected unmanaged doors
        /// </summary>
        /// <param name="siteId">The Id of the managed site containing the Unmanaged Doors</param>
        /// <param name="request">The state of the override request</param>
        /// <returns></returns>
        /// <response code="200">Success</response>
        /// <response code="400">SiteId or List of DoorIds must be provided</response>
        /// <response code="400">At least one door id must be provided</response>
        /// <response code="401">Unauthorized</response>
        [HttpPut("Site/{siteId?}/OverrideDoor")]
        public async Task<ActionResult<OverrideDoorResponse>> OverrideDoors(int? siteId, [FromBody] OverrideUnmanagedDoor request)
        {
            // As with floors, the context lives for the whole method and the session drives
            // permissions and the tenant.
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            // ThenInclude with a cast to ElevatorPanel loads each panel's UnmanagedDoor and the
            // door's Parent.ParentPanel.Partition. This query still holds every panel type, and
            // each branch below keeps only elevator panels.
            IQueryable<HardwarePanel> panelsQuery = db.Sites
                .Include(h => h.Panels).ThenInclude(p => ((ElevatorPanel)p).UnmanagedDoor).ThenInclude(h => h.Parent.ParentPanel.Partition)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted();

            // Keyed by panel MAC address, with that panel's permitted unmanaged doors as values.
            Dictionary<string, List<UnmanagedDoor>> actorsBySiteId;
            Dictionary<string, List<int>> outputsByMac;

            // With a siteId, request.DoorIds is ignored and all permitted, non-deleted unmanaged
            // doors on the site's elevator panels are taken.
            if (siteId.HasValue)
            {
                // Permission is checked per door using its parent panel's PartitionId and the door
                // Id, under the same permission used for floors.
                var queryUnmanagedDoors = (await panelsQuery
                    .Where(a => (int)a.SiteId == siteId)
                    .Where(a => a is ElevatorPanel)
                    .SelectMany(a => ((ElevatorPanel)a).UnmanagedDoor)
                    .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e => e.Id, Permissions.ManageMagneticLockElevatorFloors)
                    .FilterSoftDeleted()
                    .ToListAsync().ConfigureAwait(false))
                    .ToList();

                // Doors are grouped by their parent panel's MAC address.
                actorsBySiteId = queryUnmanagedDoors
                    .GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
            {
                // Without a siteId the body must list door ids; the error is attached to SiteId
                // and DoorIds.
                if (request.DoorIds is null || request.DoorIds.Count == 0)
                    return await ReturnValidationError(request,
                        new System.ComponentModel.DataAnnotations.ValidationResult(Validation.SiteOrUnmanagedDoorRequired, new[] { nameof(request.SiteId), nameof(request.DoorIds) }))
                        .ConfigureAwait(false);

                var doorsIds = request.DoorIds.ToArray();

                // The id filter runs after the permission and soft-delete filters, so unknown or
                // forbidden ids simply drop out.
                var queryDoors = (await panelsQuery
                    .Where(a => a is ElevatorPanel)
                    .SelectMany(a => ((ElevatorPanel)a).UnmanagedDoor)
                    .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e => e.Id, Permissions.ManageMagneticLockElevatorFloors)
                    .FilterSoftDeleted()
                    .Where(a => doorsIds.Contains(a.Id))
                    .ToListAsync()
                    .ConfigureAwait(false))
                    .ToList();

                actorsBySiteId = queryDoors
                    .GroupBy(a => a.Parent.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }

            // No permitted door matched, so nothing is sent or recorded.
            if (actorsBySiteId.Count == 0)
                return await ReturnValidationError(request,
                    new System.ComponentModel.DataAnnotations.ValidationResult(Validation.UnmanagedDoorRequired))
                    .ConfigureAwait(false);

            // Unlike floors, doors are sent by their database Id rather than by a computed relay
            // number.
            _webLink.OverrideDoors(session.TenantId, session, actorsBySiteId.ToDictionary(a => a.Key, a => a.Value.Select(b =>  b.Id).ToList()),
                request.TimeZoneMode, request.OverrideType, request.Minutes);

            // One activity per door; only Timed also stores the minutes, and other override types
            // add none.
            foreach (var keyPair in actorsBySiteId)
                foreach (var door in keyPair.Value)
                    switch (request.OverrideType)
                    {
                        case OverrideTypes.Lockout:
                            _adminActivityFactory.Create(db, door.Parent, ActivityType.LockedUnmanagedDoorOverrideRequested, door, request.TimeZoneMode.ToString());
                            break;
                        case OverrideTypes.Clear:
                            _adminActivityFactory.Create(db, door.Parent, ActivityType.UnmanagedDoorOverrideClearRequested, door, request.TimeZoneMode.ToString());
                            break;
                        case OverrideTypes.Timed:
                            _adminActivityFactory.Create(db, door.Parent, ActivityType.MomentaryUnmanagedDoorOverrideRequested, door, request.TimeZoneMode.ToString(), request.Minutes.ToString());
                            break;
                    }

            // All door activities are saved together after the command was passed on.
            await db.SaveChangesAsync().ConfigureAwait(false);
            // The response holds the same MAC-to-door-Id mapping that was sent.
            return new OkObjectResult(new OverrideDoorResponse(request.OverrideType, request.TimeZoneMode, actorsBySiteId.ToDictionary(a => a.Key, a => a.Value.Select(b => b.Id).ToList())));
        }        

        /// <summary>
        /// Overrides the selected floors
        /// </summary>
        /// <param name="siteId">The Id of the managed site containing the Floors</param>
        /// <param name="request">The state of the override request</param>
        /// <returns></returns>
        /// <response code="200">Success</response>
        /// <response code="400">SiteId or List of FloorIds must be provided</response>
        /// <response code="400">At least one floor id must be provided</response>
        /// <response code="401">Unauthorized</response>
        [HttpPut("Site/{siteId?}/OverrideLockdown")]
        public async Task<ActionResult<OverrideLockdownResponse>> OverrideLockdown(int? siteId, [FromBody] OverrideLockDown request)
        {
            // The context and admin session play the same roles as in the other two overrides.
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            // The include path loads the Partition that the permission filter, the command and the
            // activities read from each panel.
            IQueryable<ElevatorPanel> panelsQuery = db.Sites
                .Include("Panels.Elevators.Floors.Parent.ParentPanel.Partition")
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .FilterSoftDeleted();

            // Keyed by MAC address; here the values are the elevator panels themselves, not floors
            // or doors.
            Dictionary<string, List<ElevatorPanel>> actorsBySiteId;

            // With a siteId, request.PartitionIds is ignored and all permitted elevator panels on
            // the site are used.
            if (siteId.HasValue)
            {
                // Permission is checked per panel using its Partition.Id and the panel Id.
                var queryFloors = panelsQuery
                    .Where(a => (int)a.SiteId == siteId)
                    .FilterActorByPermission(session, e => e.Partition.Id, e => e.Id, Permissions.ManageMagneticLockElevatorFloors)
                    .FilterSoftDeleted()
                    .ToList();

                actorsBySiteId = queryFloors
                    .GroupBy(a => a.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
            {
                // Without a siteId the body must list partitions; the error is attached to SiteId
                // and PartitionIds.
                if (request.PartitionIds is null || request.PartitionIds.Count == 0)
                    return await ReturnValidationError(request,
                        new System.ComponentModel.DataAnnotations.ValidationResult(Validation.SiteOrPartitionRequired, new[] { nameof(request.SiteId), nameof(request.PartitionIds) }))
                        .ConfigureAwait(false);

                var partitionIds = request.PartitionIds.ToArray();

                // Panels are kept when their partition is among the requested ids, then checked
                // against the session's permission.
                var queryFloors = panelsQuery
                    .Where(a => partitionIds.Contains(a.Partition.Id))
                    .FilterActorByPermission(session, e => e.Partition.Id, e => e.Id, Permissions.ManageMagneticLockElevatorFloors)
                    .FilterSoftDeleted()
                    .ToList();

                actorsBySiteId = queryFloors
                    .GroupBy(a => a.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }


            // No permitted panel matched, so the lockdown is not sent or recorded.
            if (actorsBySiteId.Count == 0)
                return await ReturnValidationError(request,
                    new System.ComponentModel.DataAnnotations.ValidationResult(Validation.UnmanagedDoorsInPanelRequired))
                    .ConfigureAwait(false);

            // Each MAC maps to the partition id of every panel in its group, so panels sharing a
            // MAC repeat ids. No TimeZoneMode is passed for lockdowns.
            _webLink.OverrideLockDown(session.TenantId, session, actorsBySiteId.ToDictionary(a => a.Key, a => a.Value.Select(b => b.Partition.Id).ToList()),
                request.OverrideType, request.Minutes);

            // The loop variable named floor holds an ElevatorPanel, and each activity is recorded
            // against that panel's Partition. Only Timed also records the minutes.
            foreach (var pair in actorsBySiteId)
                foreach (var floor in pair.Value)
                    switch (request.OverrideType)
                    {
                        case OverrideTypes.Lockout:
                            _adminActivityFactory.Create(db, floor.Partition, ActivityType.LockDownRequested, floor);
                            break;
                        case OverrideTypes.Clear:
                            _adminActivityFactory.Create(db, floor.Partition, ActivityType.LockDownRequestClear, floor);
                            break;
                        case OverrideTypes.Timed:
                            _adminActivityFactory.Create(db, floor.Partition, ActivityType.TimedLockDownRequested, floor, request.Minutes.ToString());
                            break;
                    }

            // All lockdown activities are saved in one call.
            await db.SaveChangesAsync().ConfigureAwait(false);
            // The response carries the override type and the same MAC-to-partition-id mapping sent
            // to _webLink, with no time zone mode.
            return new OkObjectResult(new OverrideLockdownResponse(request.OverrideType, actorsBySiteId.ToDictionary(a => a.Key, a => a.Value.Select(b => b.Partition.Id).ToList())));
        }
    }
}
