/*
 * Exposes HTTP endpoints that list, find, create, edit and soft-delete holidays, and that link a
 * holiday to floor, door, user and IO groups, each link carrying a time zone. Every action first
 * obtains a database context and an admin session from the base class, then narrows each query
 * with FilterActorByPermission and FilterSoftDeleted before reading or changing rows. Writes are
 * staged on the tracked context, the context is passed to _adminActivityFactory.Create for an
 * activity entry, and a single SaveChangesAsync per request commits them. Creating a holiday can
 * produce several Holiday rows, one per partition that the requested groups belong to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Holidays;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.OperatingStates;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebServices.HolidaysService
{
    /// <summary>
    /// Callers must authenticate through either the cookie scheme or the apikey scheme, and this
    /// requirement covers every action in the class; the per-action attributes add partition
    /// permission checks on top.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class HolidaysController : SydeRo
    {
        /// <summary>
        /// Used only by GetPresetIntialDates; no other action touches the generator.
        /// </summary>
        private readonly IHolidayGenerator _holidayGenerator;
        /// <summary>
        /// Keeps the holiday generator for itself and hands the remaining services to the base
        /// class, which this class later reads back through _adminActivityFactory and
        /// _privilegeCache.
        /// </summary>
        public HolidaysController(IHolidayGenerator holidayGenerator, IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _holidayGenerator = holidayGenerator;
        }

        [HttpGet("api/Holidays/Preset/GetInitialDates")]
        public async Task<IActionResult> GetPresetIntialDates()
        {
            // Wraps whatever list the generator returns in a find response; no database context,
            // admin session or partition permission attribute is involved, so only the class-level
            // authentication applies.
            return new OkObjectResult(new GenericFindResponse<List<ProtectorNet.Holidays.DTO.PresetInitialDates>>(_holidayGenerator.GetPresetInitialDates()));
        }

        /// <summary>
        /// Two routes share this action: the plain route leaves permission null, while the
        /// ByPrivilege route binds {Permission} and passes it to FilterActorByPermission as an
        /// extra permission alongside VIEW.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.VIEW)]
        [HttpGet("/api/Holidays")]
        [HttpGet("/api/Holidays/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<Holiday>>> QueryHolidays([FromRoute] Permissions? permission, [FromQuery] GenericPagedPartitionRequest<Holiday> request, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Permission filter, soft-delete filter and the caller's optional filter are composed
            // as an IQueryable, so no SQL runs until DefaultPagedResponse executes the final
            // query.
            var query = db.Holidays
                    .FilterActorByPermission(session, Permissions.VIEW, permission)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

            // Partition narrowing is optional; when no PartitionId is given, the page spans every
            // partition that the permission filter lets through.
            if (request.PartitionId != null)
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);

            // Name ascending is supplied as the default ordering handed to the paging helper,
            // together with the request's paging settings and the cancellation token.
            var records = await DefaultPagedResponse(query, request, ct, new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") });

            return new OkObjectResult(records);
        }

        [RequiresAccessToAnyPartition(Permissions.VIEW)]
        [HttpGet("/api/Holidays/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<Holiday>>> FindHoliday([FromRoute] int id, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The id filter comes first and the permission and soft-delete filters follow, so the
            // query returns at most the one matching row, and only if the session may view it.
            var record = await db.Holidays
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.VIEW)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(ct);

            // A holiday that exists but is soft-deleted or hidden by permissions gets the same
            // not-found response as an id that was never used, so callers cannot tell the two
            // apart.
            if (record == null)
                return ReturnNotFoundError("id", id);

            return new OkObjectResult(new GenericFindResponse<Holiday>(record));
        }

        /// <summary>
        /// Reachable only while the HOLIDAY_RELAY feature flag is on; when it is off, the
        /// feature-management filter short-circuits the request before this method runs.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.VIEW)]
        [HttpGet("/api/Holidays/{HolidayId}/AvailableFloorHolidayGroups")]
        [FeatureGate(VendorFeatureFlags.HOLIDAY_RELAY)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GetAvailableResponse>> QueryAvailableFloorHolidayGroups([FromRoute] int holidayId, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The holiday is loaded first because its PartitionId scopes the group list, and a
            // missing or hidden holiday stops the request before any group query runs.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.VIEW).FilterSoftDeleted().Where(a => a.Id == holidayId).OrderBy(a => a.Name).FirstOrDefaultAsync(ct);
            if (holiday == null)
                return ReturnNotFoundError("holidayId", holidayId);

            // Lists every visible floor group in the holiday's partition, not only linked ones;
            // TimeZoneId comes from a correlated subquery and is the default value when the group
            // has no assignment to this holiday. Example: group A linked with time zone 7 and
            // unlinked group B come back as A with 7 and B with the default.
            var floorGroups = await db.HolidayFloorGroups
                .Where(a => a.PartitionId == holiday.PartitionId)
                .FilterActorByPermission(session, Permissions.FLOOR_ASSIGN, Permissions.VIEW)
                .FilterSoftDeleted()
                .Distinct()
                .OrderBy(a => a.Name)
                .Select(b => new AvailableGroupInfo
                {
                    Name = b.Name,
                    Id = b.Id,
                    PartitionId = b.PartitionId,
                    TimeZoneId = b.HolidayFloorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
                })
                .ToListAsync(ct);

            // The list may be empty when the partition has no floor groups the session may see;
            // that still returns 200.
            return new OkObjectResult(new GetAvailableResponse(floorGroups));
        }

        [RequiresAccessToAnyPartition(Permissions.VIEW)]
        [HttpGet("/api/Holidays/{HolidayId}/AvailableIOHolidayGroups")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GetIOAvailableResponse>> QueryAvailableIOHolidayGroups([FromRoute] int holidayId, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Same holiday lookup as the floor variant; the holiday must be visible with VIEW and
            // not soft-deleted.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.VIEW).FilterSoftDeleted().Where(a => a.Id == holidayId).OrderBy(a => a.Name).FirstOrDefaultAsync(ct);
            if (holiday == null)
                return ReturnNotFoundError("holidayId", holidayId);

            // Device groups are filtered with LINK and VIEW; input and output time zones each come
            // from their own subquery, so an assignment with only one side set yields the default
            // value on the other side.
            var deviceGroups = await db.HolidayDeviceGroups
                .Where(a => a.PartitionId == holiday.PartitionId)
                .FilterActorByPermission(session, Permissions.LINK, Permissions.VIEW)
                .FilterSoftDeleted()
                .Distinct()
                .OrderBy(a => a.Name)
                .Select(b => new AvailableIOGroupInfo
                {
                    Name = b.Name,
                    Id = b.Id,
                    PartitionId = b.PartitionId,
                    InputTimeZoneId = b.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == b.Id).Select(c => c.InputTimeZoneId).FirstOrDefault(),
                    OutputTimeZoneId = b.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == b.Id).Select(c => c.OutputTimeZoneId).FirstOrDefault()
                })
                .ToListAsync();

            // Uses the IO-specific response type, because each entry carries two time zone ids
            // instead of one.
            return new OkObjectResult(new GetIOAvailableResponse(deviceGroups));
        }

        [RequiresAccessToAnyPartition(Permissions.VIEW)]
        [HttpGet("/api/Holidays/{HolidayId}/AvailableDoorHolidayGroups")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GetAvailableResponse>> QueryAvailableDoorHolidayGroups([FromRoute] int holidayId, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Same holiday lookup; a hidden or deleted holiday stops the request with not-found
            // before door groups are read.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.VIEW).FilterSoftDeleted().Where(a => a.Id == holidayId).OrderBy(a => a.Name).FirstOrDefaultAsync(ct);
            if (holiday == null)
                return ReturnNotFoundError("holidayId", holidayId);

            // Door groups follow the floor pattern but are filtered with READER_ASSIGN and VIEW,
            // and the time zone comes from HolidayDoorGroupAssignments.
            var doorGroups = await db.HolidayDoorGroups
                .Where(a => a.PartitionId == holiday.PartitionId)
                .FilterActorByPermission(session, Permissions.READER_ASSIGN, Permissions.VIEW)
                .FilterSoftDeleted()
                .Distinct()
                .OrderBy(a => a.Name)
                .Select(b => new AvailableGroupInfo
                {
                    Name = b.Name,
                    Id = b.Id,
                    PartitionId = b.PartitionId,
                    TimeZoneId = b.HolidayDoorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
                })
                .ToListAsync();

            return new OkObjectResult(new GetAvailableResponse(doorGroups));
        }

        /// <summary>
        /// The action name is generic; its route binds it to the user-group listing, and clients
        /// reach it only through that path.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.VIEW)]
        [HttpGet("/api/Holidays/{HolidayId}/AvailableUserHolidayGroups")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GetAvailableResponse>> Get([FromRoute] int holidayId, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.VIEW).FilterSoftDeleted().Where(a => a.Id == holidayId).OrderBy(a => a.Name).FirstOrDefaultAsync(ct);
            if (holiday == null)
                return ReturnNotFoundError("holidayId", holidayId);

            // User groups are filtered with USER_ASSIGN and VIEW, and the time zone is taken from
            // the group's HolidayAssignments for this holiday.
            var userGroups = await db.HolidayUserGroups
                .Where(a => a.PartitionId == holiday.PartitionId)
                .FilterActorByPermission(session, Permissions.USER_ASSIGN, Permissions.VIEW)
                .FilterSoftDeleted()
                .Distinct()
                .OrderBy(a => a.Name)
                .Select(b => new AvailableGroupInfo
                {
                    Name = b.Name,
                    Id = b.Id,
                    PartitionId = b.PartitionId,
                    TimeZoneId = b.HolidayAssignments.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
                })
                .ToListAsync();

            return new OkObjectResult(new GetAvailableResponse(userGroups));
        }

        /// <summary>
        /// The attribute checks ADD against some partition; per-partition ADD is checked again
        /// further down for each holiday that will be created.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.ADD)]
        [HttpPost("/api/Holidays")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddHoliday request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Keyed by partition id, because one request can name groups from several partitions
            // and each partition gets its own Holiday sharing the request's name, date, recurrence
            // flag and description. Example: an IO group in partition 1 plus door groups in
            // partitions 1 and 2 give two holidays, partition 1 with the IO link and one door
            // link, partition 2 with the other door link.
            var holidaysAdd = new Dictionary<int, Holiday>();

            // IO
            foreach (var iohgInfo in request.IOGroups)
            {
                // Any group that is missing, soft-deleted or outside the session's permissions
                // aborts the whole request with a validation error; since SaveChangesAsync runs
                // only after all loops, nothing from earlier iterations is written.
                var iohg = await db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.LINK, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == iohgInfo.Id).FirstOrDefaultAsync();
                if (iohg == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoIOHolidayGroupFound, iohgInfo.Id)) });

                ProtectorNet.Db.HolidayInputGroupTimeZone? inputTz = null;
                // An input time zone id of zero or less leaves that side empty; only a positive id
                // is looked up, and a positive id that cannot be found is reported as an error.
                if (iohgInfo.InputTimeZoneId > 0) {
                    inputTz = await db.HolidayInputGroupTimeZones.FilterActorByPermission(session, Permissions.INPUT_TIME_ZONE_LINK, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == iohgInfo.InputTimeZoneId).FirstOrDefaultAsync();
                    if (inputTz == null)
                        return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoHolidayInputTimeZoneFound, iohgInfo.InputTimeZoneId)) });
                }

                ProtectorNet.Db.HolidayOutputGroupTimeZone? outputTz = null;
                // Output side follows the same rule as the input side, using OUTPUT_TIME_ZONE_LINK
                // instead of INPUT_TIME_ZONE_LINK.
                if (iohgInfo.OutputTimeZoneId > 0) {
                    outputTz = await db.HolidayOutputGroupTimeZones.FilterActorByPermission(session, Permissions.OUTPUT_TIME_ZONE_LINK, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == iohgInfo.OutputTimeZoneId).FirstOrDefaultAsync();
                    if (outputTz == null)
                        return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoHolidayOutputTimeZoneFound, iohgInfo.OutputTimeZoneId)) });
                }

                // The first group seen in a partition creates that partition's Holiday; later
                // groups in the same partition, from this loop or the following ones, attach to
                // the same instance.
                if (!holidaysAdd.Keys.Contains(iohg.PartitionId))
                    holidaysAdd.Add(iohg.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = iohg.PartitionId });
                
                // The assignment is added to the holiday's navigation collection rather than to
                // its own DbSet, so it is tracked together with the holiday once that holiday is
                // added to db.Holidays.
                holidaysAdd[iohg.PartitionId].HolidayIOGroups.Add(new HolidayIOGroupAssignment(holidaysAdd[iohg.PartitionId], inputTz, outputTz, iohg));
            }

            // DGs
            foreach(var dhgInfo in request.DoorGroups)
            {
                // Door groups need READER_ASSIGN together with ADD; a missing group ends the
                // request before its time zone is looked up.
                var dhg = await db.HolidayDoorGroups.FilterActorByPermission(session, Permissions.READER_ASSIGN, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == dhgInfo.Id).FirstOrDefaultAsync();
                if (dhg == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoDoorHolidayGroupFound, dhgInfo.Id)) });

                // Unlike the IO loop, the door time zone lookup has no "zero means none" case:
                // every door entry must name an existing, permitted time zone or the request
                // fails.
                var timeZone = await db.HolidayDoorGroupTimeZones.FilterActorByPermission(session, Permissions.READER_TIME_ZONE_ASSIGN, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == dhgInfo.TimeZoneId).FirstOrDefaultAsync();
                if (timeZone == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoDoorHolidayTimeZoneFound, dhgInfo.TimeZoneId)) });

                if (!holidaysAdd.Keys.Contains(dhg.PartitionId))
                    holidaysAdd.Add(dhg.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = dhg.PartitionId });
                
                // Attaches to the partition's holiday exactly as the IO loop does, so IO and door
                // links in one partition end up on the same Holiday.
                holidaysAdd[dhg.PartitionId].HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(holidaysAdd[dhg.PartitionId], timeZone, dhg));
            }

            // FGs
            foreach(var fhgInfo in request.FloorGroups)
            {
                // Group and time zone are both fetched before either null check, so when both are
                // missing, the group error is the one reported.
                var fhg = await db.HolidayFloorGroups.FilterActorByPermission(session, Permissions.FLOOR_ASSIGN, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == fhgInfo.Id).FirstOrDefaultAsync();
                var timeZone = await db.HolidayFloorGroupTimeZones.FilterActorByPermission(session, Permissions.FLOOR_TIME_ZONE_ASSIGN, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == fhgInfo.TimeZoneId).FirstOrDefaultAsync();
                if (fhg == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoFloorHolidayGroupFound, fhgInfo.Id)) });

                if (timeZone == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoFloorHolidayTimeZoneFound, fhgInfo.TimeZoneId)) });

                if (!holidaysAdd.Keys.Contains(fhg.PartitionId))
                    holidaysAdd.Add(fhg.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = fhg.PartitionId });

                // Floor assignments join the same per-partition holiday as the IO and door links.
                holidaysAdd[fhg.PartitionId].HolidayFloorGroups.Add(new HolidayFloorGroupAssignment(holidaysAdd[fhg.PartitionId], timeZone, fhg));
            }

            // UGs
            foreach(var uhgInfo in request.UserGroups)
            {
                // User groups use USER_ASSIGN and their time zones USER_TIME_ZONE_ASSIGN; as with
                // floors, both lookups run before the checks and the group error takes precedence.
                var uhg = await db.HolidayUserGroups.FilterActorByPermission(session, Permissions.USER_ASSIGN, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == uhgInfo.Id).FirstOrDefaultAsync();
                var timeZone = await db.HolidayUserGroupTimeZones.FilterActorByPermission(session, Permissions.USER_TIME_ZONE_ASSIGN, Permissions.ADD).FilterSoftDeleted().Where(a => a.Id == uhgInfo.TimeZoneId).FirstOrDefaultAsync();
                if (uhg == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoUserHolidayGroupFound, uhgInfo.Id), Array.Empty<string>()) });

                if (timeZone == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.NoUserHolidayTimeZoneFound, uhgInfo.TimeZoneId), Array.Empty<string>()) });

                if (!holidaysAdd.Keys.Contains(uhg.PartitionId))
                    holidaysAdd.Add(uhg.PartitionId, new Holiday(request.Name, request.InitialDate.Value, request.WillReoccur, 0, request.Description) { PartitionId = uhg.PartitionId });

                // After this loop every group named in the request is linked to the holiday of its
                // own partition.
                holidaysAdd[uhg.PartitionId].HolidayUserGroups.Add(new HolidayUserGroupAssignment(holidaysAdd[uhg.PartitionId], timeZone, uhg));
            }

            // Second pass over the built holidays: each holiday's partition must exist, not be
            // soft-deleted, and grant the session ADD, otherwise the request fails and none of the
            // holidays are saved.
            foreach (var holiday in holidaysAdd.Values)
            {
                var partition = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Permissions.ADD).Where(e => e.Id == holiday.PartitionId).FirstOrDefaultAsync();
                if (partition == null)
                    return await ReturnValidationError(request, new[] { new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.PartitionNotFound) });

                // Check to see if this is a duplicate based on initialdate and partition
                bool testForDuplicates = await db.Holidays.Where(a => a.PartitionId == holiday.PartitionId && a.InitialDate.Date == holiday.InitialDate.Date && a.DeletedOn == null).AnyAsync();
                // A duplicate is an undeleted holiday in the same partition whose InitialDate
                // falls on the same calendar date as the new one. Holidays in other partitions with the same date do
                // not count.
                if (testForDuplicates)
                    return await ReturnValidationError(request, new[]
                    {
                        new System.ComponentModel.DataAnnotations.ValidationResult(String.Format(ProtectorNet.Lang.Validation.HolidayDuplicate, holiday.InitialDate.ToString("yyyy-MM-dd")), new[] { "InitialDate" })
                    });
                
                // PresetHolidayType is copied onto every partition's holiday only when the request
                // supplies one; otherwise each holiday keeps the value from its constructor.
                if(request.PresetHolidayType != null)
                     holiday.PresetHolidayType = request.PresetHolidayType; 

                // Adding the holiday also tracks the assignments attached to it in the loops
                // above, and the activity entry is created against the same context.
                db.Holidays.Add(holiday);
                _adminActivityFactory.Create(db, holiday, ProtectorNet.CommonActors.ActivityType.Added);

            }

            // One save covers every partition's holiday, its assignments and its activity entries;
            // the duplicate and partition checks above have already passed for all of them.
            await db.SaveChangesAsync();

            // Runs only after the save has persisted the holidays, passing each one with its
            // partition and the privilege cache to the inclusive-privilege step.
            foreach (var holiday in holidaysAdd.Values)
            {
                await InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache, Permissions.ADD, holiday.PartitionId, holiday);
            }

            // The response carries no ids, so a client that needs the new holidays has to query
            // for them.
            return new OkObjectResult(new GenericAddResponse());
        }

        /// <summary>
        /// Behaves as an upsert: it creates the floor link when none exists and otherwise swaps its
        /// time zone; the whole action is also gated by the HOLIDAY_RELAY flag.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [FeatureGate(VendorFeatureFlags.HOLIDAY_RELAY)]
        [HttpPut("/api/Holidays/{HolidayId}/UpdateFloorAssignment/{GroupId}/{TimeZoneId}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorAssignment([FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int timeZoneId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The holiday, the group and the time zone are each checked with their own permission,
            // and the first one that fails returns 404 with the failing id as the body.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayFloorGroups.FilterActorByPermission(session, Permissions.FLOOR_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);

            var tz = await db.HolidayFloorGroupTimeZones.FilterActorByPermission(session, Permissions.FLOOR_TIME_ZONE_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == timeZoneId).FirstOrDefaultAsync();
            if (tz == null)
                return new NotFoundObjectResult(timeZoneId);

            // TimeZone is included so that the previous zone's name can be written to the activity
            // entry before it is replaced.
            var existingAssignment = await db.HolidayFloorGroupAssignments.Include(e => e.TimeZone).Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == group.Id).FirstOrDefaultAsync();

            // Stays empty when a new link is created, so the activity entry records an empty old
            // value and the new zone's name.
            string oldTZ = String.Empty;

            if(existingAssignment != null)
            {
                oldTZ = existingAssignment.TimeZone.Name;
                // Replacing the navigation lets EF Core update the foreign key on save; the
                // assignment row itself stays the same.
                existingAssignment.TimeZone = tz; 
            }
            else 
                db.HolidayFloorGroupAssignments.Add(new HolidayFloorGroupAssignment(holiday, tz, group));

            // The activity entry receives the group and an old-name/new-name pair, for example
            // "Weekdays" then "Night" when a link moves from one zone to the other.
            _adminActivityFactory.Create(db, holiday, ActivityType.Link, group, new[] { oldTZ, tz.Name });
            // changeCount is the number of rows SaveChangesAsync reports writing, which is
            // returned to the caller unchanged.
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
        }

        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [HttpPut("/api/Holidays/{HolidayId}/UpdateIOAssignment/{GroupId}/{InputTimeZoneId}/{OutputTimeZoneId}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateIOAssignment([FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int inputTimeZoneId, [FromRoute] int outputTimeZoneId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Same ASSIGN-based holiday lookup as the floor update, but this action has no feature
            // gate.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.LINK, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);
            
            // An input time zone id of zero or less means no input zone: itz stays null, and on an
            // existing link the input side is cleared.
            HolidayInputGroupTimeZone? itz = null;
            if(inputTimeZoneId > 0) {
                itz = await db.HolidayInputGroupTimeZones.FilterActorByPermission(session, Permissions.INPUT_TIME_ZONE_LINK, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == inputTimeZoneId).FirstOrDefaultAsync();
                if (itz == null)
                    return new NotFoundObjectResult(inputTimeZoneId);
            }

            HolidayOutputGroupTimeZone? otz = null;
            // The output side follows the same zero-means-none rule, checked with
            // OUTPUT_TIME_ZONE_LINK.
            if(outputTimeZoneId > 0) {
                otz = await db.HolidayOutputGroupTimeZones.FilterActorByPermission(session, Permissions.OUTPUT_TIME_ZONE_LINK, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == outputTimeZoneId).FirstOrDefaultAsync();
                if (otz == null)
                    return new NotFoundObjectResult(outputTimeZoneId);
            }

            // Both zone navigations are included so that their names are available for the
            // activity entries.
            var existingAssignment = await db.HolidayIOGroupAssignments.Include(e => e.OutputTimeZone).Include(e => e.InputTimeZone).Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == group.Id).FirstOrDefaultAsync();

            string oldOTZ = String.Empty;
            string oldITZ = String.Empty;

            if (existingAssignment != null) {
                // Either old name is null when that side had no zone, because of the
                // null-conditional access.
                oldOTZ = existingAssignment.OutputTimeZone?.Name;
                oldITZ = existingAssignment.InputTimeZone?.Name;
                // On an existing link the foreign key ids are set directly, so passing zero for a
                // side stores null there instead of keeping the previous zone.
                existingAssignment.InputTimeZoneId = itz?.Id;
                existingAssignment.OutputTimeZoneId = otz?.Id;
            }
            else {
                db.HolidayIOGroupAssignments.Add(new HolidayIOGroupAssignment(holiday, itz, otz, group));
            }

            // Two activity entries are written on every call, one for the input side and one for
            // the output side, even when a side's zone did not change.
            _adminActivityFactory.Create(db, holiday, ActivityType.Link, group, new[] { oldITZ, itz?.Name });
            _adminActivityFactory.Create(db, holiday, ActivityType.Link, group, new[] { oldOTZ, otz?.Name });
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId});
        }


        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [HttpPut("/api/Holidays/{HolidayId}/RemoveIOAssignment/{GroupId}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int holidayId, [FromRoute] int groupId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Removal needs ASSIGN on the holiday and LINK with ASSIGN on the device group; either
            // miss returns 404.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.LINK, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);

            var existingAssignment = await db.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == group.Id).FirstOrDefaultAsync();
            // Removing a link that does not exist is not an error: nothing is staged, no activity
            // is logged, and the response reports zero changes.
            if (existingAssignment != null)
            {
                db.HolidayIOGroupAssignments.Remove(existingAssignment);
                _adminActivityFactory.Create(db, holiday, ActivityType.Deleted, group);
            }

            // Saved even when nothing was staged, in which case changeCount is 0.
            var changeCount = await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
        }

        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [HttpPut("/api/Holidays/{HolidayId}/UpdateDoorAssignment/{GroupId}/{TimeZoneId}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayAssignment([FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int timeZoneId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Door update mirrors the floor update, with READER_ASSIGN for the group and
            // READER_TIME_ZONE_ASSIGN for the zone.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayDoorGroups.FilterActorByPermission(session, Permissions.READER_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);

            var tz = await db.HolidayDoorGroupTimeZones.FilterActorByPermission(session, Permissions.READER_TIME_ZONE_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == timeZoneId).FirstOrDefaultAsync();
            if (tz == null)
                return new NotFoundObjectResult(timeZoneId);

            // TimeZone is included for the old name, as in the floor update.
            var existingAssignment = await db.HolidayDoorGroupAssignments.Include(e => e.TimeZone).Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == group.Id).FirstOrDefaultAsync();
            string oldTZ = String.Empty;

            // Existing link gets its time zone swapped; otherwise a new link is added directly to
            // its DbSet because the holiday is already persisted.
            if (existingAssignment != null) {
                oldTZ = existingAssignment.TimeZone.Name;
                existingAssignment.TimeZone = tz;
            }
            else {
                db.HolidayDoorGroupAssignments.Add(new HolidayDoorGroupAssignment(holiday, tz, group));
            }

            // One activity entry per call, with the old and new zone names.
            _adminActivityFactory.Create(db, holiday, ActivityType.Link, group, new[] { oldTZ, tz.Name });
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
        }

        /// <summary>
        /// Feature-gated like the other floor actions, so floor links can only be removed while
        /// HOLIDAY_RELAY is enabled.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [FeatureGate(VendorFeatureFlags.HOLIDAY_RELAY)]
        [HttpPut("/api/Holidays/{HolidayId}/RemoveFloorAssignment/{GroupId}")]
        public async Task<ActionResult<GenericUpdateResponse>> RemoveFloorAssignment([FromRoute] int holidayId, [FromRoute] int groupId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayFloorGroups.FilterActorByPermission(session, Permissions.FLOOR_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);

            // Looks up the link by holiday and group id; absence is treated as nothing to do, not
            // as not-found.
            var existingAssignment = await db.HolidayFloorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == group.Id).FirstOrDefaultAsync();
            if (existingAssignment != null)
            {
                // Only the link row is removed, while the holiday and the floor group themselves
                // are untouched.
                db.HolidayFloorGroupAssignments.Remove(existingAssignment);
                _adminActivityFactory.Create(db, holiday, ActivityType.Deleted, group);
            }

            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
        }

        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [HttpPut("/api/Holidays/{HolidayId}/RemoveDoorAssignment/{GroupId}")]
        public async Task<ActionResult<GenericUpdateResponse>> RemoveDoorAssignment([FromRoute] int holidayId, [FromRoute] int groupId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Door removal uses the same holiday check as the other link actions.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayDoorGroups.FilterActorByPermission(session, Permissions.READER_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);

            // Same idempotent removal as the IO and floor variants: a missing door link gives a
            // 200 with zero changes.
            var existingAssignment = await db.HolidayDoorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == group.Id).FirstOrDefaultAsync();
            if (existingAssignment != null)
            {
                db.HolidayDoorGroupAssignments.Remove(existingAssignment);
                _adminActivityFactory.Create(db, holiday, ActivityType.Deleted, group);
            }

            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
        }
        
        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [HttpPut("/api/Holidays/{HolidayId}/UpdateUserAssignment/{GroupId}/{TimeZoneId}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateUserAssignment([FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int timeZoneId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // User update follows the floor and door pattern with USER_ASSIGN and
            // USER_TIME_ZONE_ASSIGN.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayUserGroups.FilterActorByPermission(session, Permissions.USER_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);

            var tz = await db.HolidayUserGroupTimeZones.FilterActorByPermission(session, Permissions.USER_TIME_ZONE_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == timeZoneId).FirstOrDefaultAsync();
            if (tz == null)
                return new NotFoundObjectResult(timeZoneId);

            // TimeZone is included for the activity entry's old name.
            var existingAssignment = await db.HolidayUserGroupAssignments.Include(e => e.TimeZone).Where(a => a.HolidayId == holiday.Id && a.UserGroupId == group.Id).FirstOrDefaultAsync();
            string oldTZ = string.Empty;

            if (existingAssignment != null)
            {
                // The null-conditional access makes oldTZ null rather than throwing when an
                // existing link has no loaded time zone.
                oldTZ = existingAssignment.TimeZone?.Name;
                existingAssignment.TimeZone = tz;
            }
            else
                db.HolidayUserGroupAssignments.Add(new HolidayUserGroupAssignment(holiday, tz, group));

            // Logged with the old and new zone names, exactly like the door and floor updates.
            _adminActivityFactory.Create(db, holiday, ActivityType.Link, group, new[] { oldTZ, tz.Name });

            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });

        }

        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [HttpPut("/api/Holidays/{HolidayId}/RemoveUserAssignment/{GroupId}")]
        public async Task<ActionResult<GenericUpdateResponse>> RemoveUserAssignment([FromRoute] int holidayId, [FromRoute] int groupId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // User-link removal needs ASSIGN on the holiday and USER_ASSIGN with ASSIGN on the
            // group.
            var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == holidayId).FirstOrDefaultAsync();
            if (holiday == null)
                return new NotFoundObjectResult(holidayId);

            var group = await db.HolidayUserGroups.FilterActorByPermission(session, Permissions.USER_ASSIGN, Permissions.ASSIGN).FilterSoftDeleted().Where(a => a.Id == groupId).FirstOrDefaultAsync();
            if (group == null)
                return new NotFoundObjectResult(groupId);

            // As with the other removals, a missing link is silently skipped.
            var existingAssignment = await db.HolidayUserGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == group.Id).FirstOrDefaultAsync();
            if (existingAssignment != null)
            {
                db.HolidayUserGroupAssignments.Remove(existingAssignment);
                _adminActivityFactory.Create(db, holiday, ActivityType.Deleted, group);
            }

            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });

        }

        [RequiresAccessToAnyPartition(Permissions.ASSIGN)]
        [HttpPut("/api/Holidays/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Edits require ASSIGN on the holiday, not a separate modify permission, and
            // soft-deleted holidays return 404.
            var result = await db.Holidays.Where(a => a.Id == id).FilterActorByPermission(session, Permissions.ASSIGN).FilterSoftDeleted().FirstOrDefaultAsync();
            if (result == null)
                return new NotFoundObjectResult(id);

            // Copies the request's named properties onto the tracked entity, so EF Core change
            // tracking sees them as modifications to this holiday.
            await ModelBinder.ModelBinder.Bind<Holiday, MainDatabaseContext>(result, request.Properties, null);
            // The duplicate check runs only when InitialDate is among the submitted properties, so
            // edits to other fields never fail on date clashes.
            if (request.Properties.Where(a => a.Name == nameof(Holiday.InitialDate)).Any()) {
                // The holiday being edited is excluded by id, so resubmitting its own current date
                // is not a duplicate; another undeleted holiday in the same partition on that
                // calendar date is.
                bool testForDuplicates = await db.Holidays.Where(a => a.PartitionId == result.PartitionId && a.InitialDate.Date == result.InitialDate.Date && a.DeletedOn == null && a.Id != result.Id).AnyAsync();
                if (testForDuplicates)
                    return await ReturnValidationError(request, new[]
                    {
                        new System.ComponentModel.DataAnnotations.ValidationResult(String.Format(ProtectorNet.Lang.Validation.HolidayDuplicate, result.InitialDate.ToString("yyyy-MM-dd")), new[] { nameof(Holiday.InitialDate) })
                    });
            }

            // Change detection decides whether to log: an activity entry is created only when at
            // least one property actually changed, and the ?? 0 treats a missing property set as
            // no change.
            var changes = FindChanges<Holiday, int>(db, result.Id, a => a.Entity.Id);
            if ((changes.CurrentValues?.Properties?.Count ?? 0) > 0)
                _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // Validation gates the save; on failure the collected LastValidationResults are
            // returned and SaveChangesAsync is not called.
            if (Validate(result))
            {
                var changeCount = await db.SaveChangesAsync();
                return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
            } else
            {
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }
        }

        [RequiresAccessToAnyPartition(Permissions.DELETE)]
        [HttpDelete("/api/Holidays/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Requires DELETE on the holiday; because soft-deleted rows are filtered out, deleting
            // the same holiday twice returns 404 the second time.
            var result = await db.Holidays.Where(a => a.Id == id).FilterActorByPermission(session, Permissions.DELETE).FilterSoftDeleted().FirstOrDefaultAsync();
            if (result == null)
                return new NotFoundObjectResult(id);

            // Marks the holiday deleted instead of removing the row, and its assignment rows are
            // not touched here.
            result.DoSoftDelete();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            // The soft-delete flag and the activity entry are saved together; the response does
            // not report a change count.
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }
    }
}
