/*
 * Serves read-only HTTP endpoints for one-time run overrides on doors and floors, and for the
 * override templates an administrator can use. Each handler opens the tenant database from GetDb
 * and reads the caller's session from GetAdminSession. It then builds a query that drops
 * soft-deleted rows and keeps only what the session's permissions allow. List endpoints project
 * rows into view models and hand them to the shared paging helper. Group endpoints load every row
 * sharing a GroupId and fold them into one group object, taking the shared fields from the first
 * row.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{

    /// <summary>
    /// A request is accepted if any one of the three listed authentication schemes succeeds:
    /// cookie, API key or the odysseykey scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class OneTimeRunTimeZonesController : SydeRo
    {
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// The first five dependencies go straight to the base class, which supplies GetDb,
        /// GetAdminSession and DefaultPagedResponse.
        /// </summary>
        public OneTimeRunTimeZonesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            ITimeProvider timeProvider,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache
            ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
        }

        [RequiresAccessToAnyPartition(Permissions.View_Door_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Doors")]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/ByPrivilege/{permission}")]
        [HttpGet("/api/DoorOneTimeRuns")]
        public async Task<ActionResult<GenericPagedResponse<DoorOneTimeRunViewModel>>> Get([FromRoute] Permissions? permission, [FromQuery] QueryDoorOneTimeRunHolidayTimeZones request, [FromQuery] int? partitionId = null)
        {
            using MainDatabaseContext db = await GetDb();
            // The session is fetched before the query is built because FilterActorByPermission
            // needs it to scope rows to this administrator.
            HCCustomSession session = await GetAdminSession();

            // The filters run before the Select, so they act on the entity, and the projection
            // flattens the door's site name through the panel chain. The route's optional
            // permission is passed along beside the fixed one.
            IQueryable<DoorOneTimeRunViewModel> query = db.DoorOneTimeRunTimeZones.FilterSoftDeleted()

                .FilterActorByPermission(session, Permissions.View_Door_OneTimeRuns, permission)
                .OptionalFilter(request.Filter)

                .Select(a => new DoorOneTimeRunViewModel
                {
                    Id = a.Id,
                    DoorName = a.Door.Name,
                    SiteName = a.Door.ParentPanel.Site.Name,
                    Description = a.Description,
                    TimeSpanStateVal = a.TimeSpanStateVal,
                    StartTime = a.StartTime,
                    StopTime = a.StopTime,
                    Name = a.Name,
                    PartitionId = a.PartitionId,

                    GroupId = a.GroupId
                });


            // The partition filter is applied after projection on the view model's PartitionId; a
            // null query value leaves every permitted partition in the result.
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);


            // Passes Name descending as the default ordering for the paging helper, which pages
            // and counts the query built above.
            GenericPagedResponse<DoorOneTimeRunViewModel> resp = await DefaultPagedResponse(query, request,
                                new OrderByDefinition(OrderByDirection.Desc, nameof(DoorOneTimeRunTimeZone.Name)));

            return Ok(resp);
        }

        [RequiresAccessToAnyPartition(Permissions.View_Floor_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Floors")]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/ByPrivilege/{permission}")]
        [HttpGet("/api/FloorOneTimeRuns")]
        public async Task<ActionResult<GenericPagedResponse<FloorOneTimeRunViewModel>>> Get([FromRoute] Permissions? permission, [FromQuery] QueryFloorOneTimeRunHolidayTimeZones request, [FromQuery] int? partitionId = null)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // The floor's site name is reached through its parent's panel, one hop deeper than for
            // doors, and ParentName is also taken from that parent.
            IQueryable<FloorOneTimeRunViewModel> query = db.FloorOneTimeRunTimeZones.FilterSoftDeleted()

                .FilterActorByPermission(session, Permissions.View_Floor_OneTimeRuns, permission)
                .OptionalFilter(request.Filter)

                .Select(a => new FloorOneTimeRunViewModel
                {
                    Id = a.Id,
                    FloorName = a.Floor.Name,
                    SiteName = a.Floor.Parent.ParentPanel.Site.Name,
                    Description = a.Description,
                    TimeSpanStateVal = a.TimeSpanStateVal,
                    StartTime = a.StartTime,
                    StopTime = a.StopTime,
                    Name = a.Name,
                    PartitionId = a.PartitionId,
                    ParentName = a.Floor.Parent.Name,
                    GroupId = a.GroupId
                });


            // As with doors, omitting partitionId returns rows from every partition the permission
            // filter allows.
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);


            GenericPagedResponse<FloorOneTimeRunViewModel> resp = await DefaultPagedResponse(query, request,
                                new OrderByDefinition(OrderByDirection.Desc, nameof(FloorOneTimeRunTimeZone.Name)));

            return Ok(resp);
        }

        [RequiresAccessToAnyPartition(Permissions.View_Door_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/{id}")]
        public async Task<ActionResult<GenericFindResponse<DoorOneTimeRunTimeZone>>> Get([FromRoute] int id)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Including Door makes the navigation load with the entity, so the response carries
            // the door details as well as the override row.
            DoorOneTimeRunTimeZone otr = await db.DoorOneTimeRunTimeZones.Include(e => e.Door)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id)
                    .FilterActorByPermission(session, Permissions.View_Door_OneTimeRuns)
                    .FirstOrDefaultAsync();

            // A row that exists but is soft-deleted or outside the caller's permissions also
            // yields NotFound, so callers cannot tell these cases apart.
            if (otr == null)
                return NotFound(id);

            return Ok(new GenericFindResponse<DoorOneTimeRunTimeZone>(otr));
        }

        [RequiresAccessToAnyPartition(Permissions.View_Door_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/group/{id}")]
        public async Task<ActionResult<GenericFindResponse<DoorOneTimeRunTimeZoneGroup>>> GetGroup([FromRoute] Guid id)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Loads every permitted, non-deleted door row sharing the group GUID; each row is one
            // door on one start time.
            List<DoorOneTimeRunTimeZone> otr = await db.DoorOneTimeRunTimeZones.Include(e => e.Door)
                    .FilterSoftDeleted()
                    .Where(a => a.GroupId == id)
                    .FilterActorByPermission(session, Permissions.View_Door_OneTimeRuns)
                    .ToListAsync();

            // ToListAsync gives an empty list when nothing matches, and that empty list is the
            // case that returns NotFound here.
            if (otr == null || otr.Count == 0)
                return NotFound(id);

            // Name, GroupId, stop date, times and partition are all read from the first row, so
            // they depend on the rows in a group sharing these values.
            DoorOneTimeRunTimeZoneGroup test = new()
            {
                Name = otr[0].Name,
                GroupId = otr[0].GroupId.Value
            };

            // Distinct runs on the full StartTime before the conversion to DateOnly, so two rows
            // on one day with different start times give that day twice.
            test.Dates = otr.Select(a => a.StartTime).Distinct().Select(s => DateOnly.FromDateTime(s)).ToList();
            test.StopDate = DateOnly.FromDateTime(otr[0].StopTime);


            // Stores the time of day as minutes since midnight; for example, a start at 08:30
            // gives 30 + 8 * 60 = 510.
            test.StartTime = otr[0].StartTime.Minute + otr[0].StartTime.Hour * 60;
            // The stop time uses the same encoding, so 17:45 gives 45 + 17 * 60 = 1065.
            test.StopTime = otr[0].StopTime.Minute + otr[0].StopTime.Hour * 60;

            // A door appears once per start date in the rows, so DistinctBy keeps one entry per
            // door, and its Mode comes from the first row seen for that door.
            test.Doors = otr.Select(e => new DoorSelection()
            {
                Id = e.DoorId,
                Mode = e.TimeSpanStateVal,
            }).DistinctBy(a => a.Id).ToList();
            test.PartitionId = otr[0].PartitionId;

            return Ok(new GenericFindResponse<DoorOneTimeRunTimeZoneGroup>(test));
        }

        [RequiresAccessToAnyPartition(Permissions.View_Floor_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/{id}")]
        public async Task<ActionResult<GenericFindResponse<FloorOneTimeRunTimeZone>>> GetOTR([FromRoute] int id)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Same lookup as the single door endpoint, but it loads the Floor navigation with the
            // row.
            FloorOneTimeRunTimeZone otr = await db.FloorOneTimeRunTimeZones.Include(e=>e.Floor)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id)
                    .FilterActorByPermission(session, Permissions.View_Floor_OneTimeRuns)
                    .FirstOrDefaultAsync();

            if (otr == null)
                return NotFound(id);

            return Ok(new GenericFindResponse<FloorOneTimeRunTimeZone>(otr));
        }

        [RequiresAccessToAnyPartition(Permissions.View_Floor_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/group/{id}")]
        public async Task<ActionResult<GenericFindResponse<FloorOneTimeRunTimeZoneGroup>>> GetOTRGroup([FromRoute] Guid id)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Gathers every permitted, non-deleted floor row in the group; the folding below
            // mirrors the door group endpoint.
            List<FloorOneTimeRunTimeZone> otr = await db.FloorOneTimeRunTimeZones.Include(e=>e.Floor)
                    .FilterSoftDeleted()
                    .Where(a => a.GroupId == id)
                    .FilterActorByPermission(session, Permissions.View_Floor_OneTimeRuns)
                    .ToListAsync();

            if (otr == null || otr.Count == 0)
                return NotFound(id);

            FloorOneTimeRunTimeZoneGroup test = new()
            {
                Name = otr[0].Name,
                GroupId = otr[0].GroupId.Value
            };

            // Same date collapse as for doors: distinct full start times, then each one becomes a
            // calendar date.
            test.Dates = otr.Select(a => a.StartTime).Distinct().Select(s => DateOnly.FromDateTime(s)).ToList();
            test.StopDate = DateOnly.FromDateTime(otr[0].StopTime);


            // Minutes since midnight again, so 22:00 gives 0 + 22 * 60 = 1320.
            test.StartTime = otr[0].StartTime.Minute + otr[0].StartTime.Hour * 60;
            test.StopTime = otr[0].StopTime.Minute + otr[0].StopTime.Hour * 60;

            // Keeps one selection per floor, and its Mode comes from the first row for that floor.
            test.Floors = otr.Select(e => new FloorSelection()
            {
                Id = e.FloorId,
                Mode = e.TimeSpanStateVal,
            }).DistinctBy(a => a.Id).ToList();
            test.PartitionId = otr[0].PartitionId;

            return Ok(new GenericFindResponse<FloorOneTimeRunTimeZoneGroup>(test));
        }

        [RequiresAccessToAnyPartition(Permissions.Add_Door_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Templates")]
        public async Task<ActionResult<GenericPagedResponse<OTRTemplate>>> QueryOTRTemplates([FromQuery] QueryOTRTemplates request)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // An administrator sees templates marked Global plus the ones they own, and only of
            // the OTRType named in the request.
            IQueryable<OTRTemplate> query = db.OTRTemplates.FilterSoftDeleted()

                .Where(e => (e.Global || e.AdministratorId == session.AdministratorId)
                && e.OTRType == request.OTRType);


            // The default ordering is Id descending, which differs from the Name ordering used for
            // the override lists.
            GenericPagedResponse<OTRTemplate> resp = await DefaultPagedResponse(query, request,
                                new OrderByDefinition(OrderByDirection.Desc, nameof(OTRTemplate.Id)));

            return Ok(resp);
        }

    }
}
