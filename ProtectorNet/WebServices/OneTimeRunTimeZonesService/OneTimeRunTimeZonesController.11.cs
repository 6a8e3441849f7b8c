/*
 * Serves the HTTP API for one-time-run time zones: dated entries that tie a door or an elevator
 * floor to a start time, a stop time and a mode, with paired door and floor handlers for list,
 * fetch, available-targets, create, edit and delete. Each handler awaits GetDb and
 * GetAdminSession, builds a query that drops soft-deleted rows and passes the session and a
 * permission to a filter, then either returns results or changes tracked entities and calls
 * SaveChangesAsync once. Every write queues an admin activity entry on the same context first, so
 * it is saved in the same call. Creates check a per-target limit and time overlap, edits check
 * that Name is unique, and deletes stamp DeletedOn.
 */
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.AdminActivity;
using ProtectorNet.ACE.Server;
using System.ComponentModel.DataAnnotations;
using static ProtectorNet.Db.PermissionQueryableHelpers;
using ProtectorNet.Db;
using static ProtectorNet.ServiceExtensionHelpers;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.DateHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Lang;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    /// <summary>
    /// A request is accepted when either the cookie scheme or the API-key scheme authenticates it.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class OneTimeRunTimeZonesController : SydeRo
    {
        /// <summary>
        /// Supplies UtcNow for two purposes: the DeletedOn stamp on deletes, and the cutoff that
        /// separates current entries from past ones in the create-time limit checks.
        /// </summary>
        readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Only the time provider is kept here; every other dependency goes to the base
        /// constructor, which makes _adminActivityFactory and _privilegeCache available to the
        /// handlers below.
        /// </summary>
        public OneTimeRunTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, ITimeProvider timeProvider, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Three routes lead here, and only the ByPrivilege route fills permission. On the other
        /// two it is null, and FilterActorByPermission receives just OTRDoorsView.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRDoorsView)]
        [HttpGet("/api/OneTimeRunTimeZones/Doors")]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/ByPrivilege/{Permission}")]
        [HttpGet("/api/DoorOneTimeRuns")]
        public async Task<ActionResult<GenericPagedResponse<DoorOneTimeRunViewModel>>> Get([FromRoute] Permissions? permission, [FromQuery] QueryDoorOneTimeRunHolidayTimeZones request, [FromQuery] int? partitionId = null)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The projection runs in the database, reading the door, panel and site names through
            // navigation properties. Soft-deleted rows and rows outside the permission filter are
            // dropped before the projection.
            var query = db.DoorOneTimeRunTimeZones
                 .FilterSoftDeleted()
                 .FilterActorByPermission(session, Permissions.OTRDoorsView, permission)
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
                     PartitionId = a.PartitionId
                 });

            // The partition filter applies to the projected PartitionId. With no partitionId query
            // value, rows from every partition that passed the permission filter are returned.
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // Name ascending is passed as the default order; the request carries the paging values
            // and any order it gives.
            var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));

            return new OkObjectResult(response);
        }

        /// <summary>
        /// This mirrors the door list. The site is reached through the floor's parent elevator and
        /// its panel, and ParentName adds the elevator's name.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRFloorsView)]
        [HttpGet("/api/OneTimeRunTimeZones/Floors")]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/ByPrivilege/{Permission}")]
        [HttpGet("/api/FloorOneTimeRuns")]
        public async Task<ActionResult<GenericPagedResponse<FloorOneTimeRunViewModel>>> Get([FromRoute] Permissions? permission, [FromQuery] QueryFloorOneTimeRunHolidayTimeZones request, [FromQuery] int? partitionId = null)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var query = db.FloorOneTimeRunTimeZones
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.OTRFloorsView, permission)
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
                    ParentName = a.Floor.Parent.Name
                });

            // The partition filter works as in the door list: it is applied after the projection
            // and skipped when partitionId is absent.
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));

            return new OkObjectResult(response);
        }

        /// <summary>
        /// Returns the stored entity itself rather than a view model. The Include loads its Door so
        /// the response carries the door as well.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRDoorsView)]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/{Id}")]
        public async Task<ActionResult<GenericFindResponse<DoorOneTimeRunTimeZone>>> Get([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The soft-delete filter and the permission filter apply to this single-row lookup
            // too. A row that is deleted, or that the session may not view, gives the same 404 as
            // an id that does not exist.
            var otr = await db.DoorOneTimeRunTimeZones
                .Include(e => e.Door)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.OTRDoorsView)
                .FirstOrDefaultAsync();

            if (otr == null)
                return new NotFoundObjectResult(id);

            return new OkObjectResult(new GenericFindResponse<DoorOneTimeRunTimeZone>(otr));
        }

        /// <summary>
        /// This is the floor counterpart of the door fetch. The Include loads the Floor navigation,
        /// and a deleted, hidden or unknown id returns 404 with the id.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRFloorsView)]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/{Id}")]
        public async Task<ActionResult<GenericFindResponse<FloorOneTimeRunTimeZone>>> GetOTR([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var otr = await db.FloorOneTimeRunTimeZones
                .Include(e => e.Floor)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.OTRFloorsView)
                .FirstOrDefaultAsync();

            if (otr == null)
                return new NotFoundObjectResult(id);

            return new OkObjectResult(new GenericFindResponse<FloorOneTimeRunTimeZone>(otr));
        }

        /// <summary>
        /// Lists the floors an administrator with OTRFloorsCreate rights may target. It walks from
        /// the customer's sites through elevator panels and elevators to their floors, skipping
        /// soft-deleted rows at each level.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRFloorsCreate)]
        [HttpGet("/api/OneTimeRunTimeZones/Floors/Available")]
        public async Task<ActionResult<GetAvailableDoorsResponse>> Get()
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Permission filtering happens at the elevator level, before the walk moves on to
            // floors. Distinct removes any floor reached more than once.
            var floorInfo = db.Sites
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.OTRFloorsCreate)
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .Distinct()
                .OrderBy(a => a.Name);

            // The later OrderBy replaces the Name order given above. Results come back sorted by
            // elevator name and then floor number, so floors 1, 2 and 10 of elevator "A" come
            // before any floor of elevator "B".
            var availFloors = await floorInfo.Select(b => new AvailableFloorInfo
            {
                Id = b.Id,
                PartitionId = b.Parent.ParentPanel.Site.PartitionId,
                Name = b.Name,
                SiteName = b.Parent.ParentPanel.Site.Name,
                ParentName = b.Parent.Name,
                FloorNumber = b.FloorNumber
            }).OrderBy(a => a.ParentName).ThenBy(a => a.FloorNumber).ToListAsync();

            return new OkObjectResult(new GetAvailableFloorsResponse(availFloors));
        }

        /// <summary>
        /// Lists the doors that can get a new entry. Each door reaches the permission filter with
        /// its panel's partition id and its own id, checked against View_Doors and OTRDoorsCreate.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRDoorsCreate)]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/Available")]
        public async Task<ActionResult<GetAvailableDoorsResponse>> GetOTRDoorsAvailable()
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Only panels of type DoorPanel are kept, so doors on other panel types never appear.
            var doorInfo = db.Sites
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is DoorPanel)
                .SelectMany(a => a.Doors)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Doors, Permissions.OTRDoorsCreate)
                .Distinct()
                .OrderBy(a => a.Name);

            // Each door carries its site's partition id so the client can tell which partition a
            // new entry will land in.
            var result = new GetAvailableDoorsResponse() {
                Results = await doorInfo.Select(b => new AvailableDoorInfo
                {
                    Id = b.Id,
                    PartitionId = b.ParentPanel.Site.PartitionId,
                    Name = b.Name,
                    SiteName = b.ParentPanel.Site.Name
                }).ToListAsync()
            };

            return new OkObjectResult(result);

        }

        /// <summary>
        /// Delete is a soft delete: the row stays in the table with DeletedOn set. From then on
        /// every query here that filters soft-deleted rows skips it.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRFloorsDelete)]
        [HttpDelete("/api/OneTimeRunTimeZones/Floors/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.FloorOneTimeRunTimeZones
                .Where(a => a.Id == id)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.OTRFloorsDelete)
                .FirstOrDefaultAsync();

            // A second delete of the same id reaches this branch, because the row now carries
            // DeletedOn and is filtered out.
            if (result == null)
                return new NotFoundObjectResult(id);

            result.DeletedOn = _timeProvider.UtcNow();

            // The activity entry is created on the same context before SaveChangesAsync. The
            // DeletedOn stamp and the activity record are therefore written in the same save.
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }

        /// <summary>
        /// This mirrors the floor delete: it checks OTRDoorsDelete, stamps DeletedOn, records a
        /// Deleted activity and saves both together.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRDoorsDelete)]
        [HttpDelete("/api/OneTimeRunTimeZones/Doors/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorOTR([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.DoorOneTimeRunTimeZones
                .Where(a => a.Id == id)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.OTRDoorsDelete)
                .FirstOrDefaultAsync();

            if (result == null)
                return new NotFoundObjectResult(id);

            result.DeletedOn = _timeProvider.UtcNow();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }

        /// <summary>
        /// Edits one floor entry with a generic list of property changes, not a typed body.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRFloorsEdit)]
        [HttpPut("/api/OneTimeRunTimeZones/Floors/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The lookup uses the edit permission, so a user who may view the row but not edit it
            // gets 404.
            var row = await db.FloorOneTimeRunTimeZones.Where(a => a.Id == id).FilterSoftDeleted().FilterActorByPermission(session, Permissions.OTRFloorsEdit).FirstOrDefaultAsync();

            if (row == null)
                return new NotFoundObjectResult(id);

            // Applies request.Properties to the tracked row. Changes to Name also run
            // ValidateUniqueName, which reports a clash within the row's partition.
            await ProtectorNet.ModelBinder.ModelBinder.Bind(row, request.Properties, db, ModelBinderCustomCheck<FloorOneTimeRunTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));
            
            // The Modified activity is queued before validation. When validation fails,
            // SaveChangesAsync is not reached, so neither the change nor the activity is written
            // by this request.
            _adminActivityFactory.Create(db, row, ActivityType.Modified);

            // When Validate returns false, the else branch sends back LastValidationResults as the
            // error. On success, Changes holds the count that SaveChangesAsync returned.
            if (Validate(row))
            {
                var val = await db.SaveChangesAsync();

                return new OkObjectResult(new GenericUpdateResponse { Changes = val, Id = id });
            }
            else
                return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        /// <summary>
        /// Edits a door entry in the same way as the floor edit. A missing or hidden row here is
        /// reported as a validation error on Id, not as 404.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRDoorsEdit)]
        [HttpPut("/api/OneTimeRunTimeZones/Doors/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOTR([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var row = await db.DoorOneTimeRunTimeZones.FilterSoftDeleted().Where(a => a.Id == id).FilterActorByPermission(session, Permissions.OTRDoorsEdit).FirstOrDefaultAsync();
            
            if (row == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.OTRNotFound, new[] { "Id" }));
            
            await ProtectorNet.ModelBinder.ModelBinder.Bind(row, request.Properties, db, ModelBinderCustomCheck<DoorOneTimeRunTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));
            
            _adminActivityFactory.Create(db, row, ActivityType.Modified);
            
            if (Validate(row))
            {
                var val = await db.SaveChangesAsync();

                return new OkObjectResult(new GenericUpdateResponse { Changes = val, Id = id });
            }
            else
                return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        /// <summary>
        /// Serves as the Name check for the floor edit. A value that is not a string, null
        /// included, gives newName null and passes.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, FloorOneTimeRunTimeZone record, System.Reflection.PropertyInfo property, object value)
        {
            var newName = value as string;

            if (newName != null)
            {
                // The stored name is also lowered in the query, so the comparison ignores case.
                // Renaming to "lobby" fails when "Lobby" already exists in the same partition.
                newName = newName.ToLower();

                // Soft-deleted rows are left out, so a deleted override's name can be reused.
                var conflicts = await db.FloorOneTimeRunTimeZones.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }

            // A match is only a clash when it has the same PartitionId and a different Id. A row
            // keeping its own name therefore passes, and the same name may appear in other
            // partitions.
            return ValidationResult.Success;
        }

        /// <summary>
        /// Does the same job for door entries: a case-insensitive name clash is checked among live
        /// door entries of the record's partition, other than the record itself.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, DoorOneTimeRunTimeZone record, System.Reflection.PropertyInfo property, object value)
        {
            var newName = value as string;

            if (newName != null)
            {
                newName = newName.ToLower();

                var conflicts = await db.DoorOneTimeRunTimeZones.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Creates one entry per selected door. All entries share the name, description and times,
        /// and each door gets its own Mode.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRDoorsCreate)]
        [HttpPost("/api/OneTimeRunTimeZones/Doors")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddDoorOTRTimeZone request)
        {
            // Model-state errors are returned before any database work.
            if (!ValidateModelState(out ActionResult res))
                return res;

            var db = await GetDb();
            var session = await GetAdminSession();
            // An absent or empty door list is rejected, so the loop below always has at least one
            // door.
            if (request.Doors == null || request.Doors.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.DoorsRequired));

            // Keeps the new entities for the partition step that runs after the save.
            List<DoorOneTimeRunTimeZone> addedOTR = new List<DoorOneTimeRunTimeZone>();
            foreach (DoorSelections doorEntry in request.Doors)
            {
                // Resolves the door through the customer's sites, applying soft-delete and
                // OTRDoorsCreate filters, and collects the site's partition id at the same time.
                var doorInfo = await db.Sites
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.OTRDoorsCreate)
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .Where(t => t is DoorPanel)
                    .SelectMany(a => a.Doors)
                    .FilterSoftDeleted()
                    .Distinct()
                    .Where(a => a.Id == doorEntry.Id)
                    .Select(c => new { door = c, partitionId = c.ParentPanel.Site.PartitionId })
                    .FirstOrDefaultAsync();
                // Any failing door returns at once, so SaveChangesAsync below is not reached and
                // the request saves none of the doors.
                if (doorInfo == null || !(doorInfo.door is Door))
                    return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound));
                // Loads the door's live entries from the database once, so the limit check and the
                // overlap check below both run in memory on the same list.
                var doorOtrs = await db.DoorOneTimeRunTimeZones.FilterSoftDeleted().Where(a => a.DoorId == doorInfo.door.Id).ToListAsync();
                // Counts entries whose StopTime is now or later. A door with 32 current or future
                // entries is refused, while entries that have already stopped do not count.
                if (doorOtrs.Count(a => a.StopTime >= _timeProvider.UtcNow()) >= 32)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTRMaxCount, 32)));
                // Uses a closed-interval overlap test. An existing 10:00–12:00 entry blocks a
                // request for 12:00–14:00, because 10:00 ≤ 14:00 and 12:00 ≤ 12:00.
                var existingOtr = doorOtrs.Where(a => a.StartTime <= request.StopTime && request.StartTime <= a.StopTime && a.DeletedOn == null);
                if (existingOtr.Any())
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTROverlap, doorInfo.door.Name)));
                // The new entity takes the door's site partition, not a partition from the
                // request.
                var otr = new DoorOneTimeRunTimeZone
                {
                    Description = request.Description,
                    Door = doorInfo.door as Door,
                    Name = request.Name,
                    StartTime = request.StartTime,
                    StopTime = request.StopTime,
                    TimeSpanState = doorEntry.Mode,
                    PartitionId = doorInfo.partitionId
                };
                addedOTR.Add(otr);
                db.DoorOneTimeRunTimeZones.Add(otr);
                _adminActivityFactory.Create(db, otr, ActivityType.Added);
            }
            // A single save writes every new entry together with its Added activity records.
            await db.SaveChangesAsync();

            // Runs only after the save, so each entity passed to InclusivePartitionAdd has already
            // been persisted.
            foreach (var otr in addedOTR)
            {
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.OTRDoorsCreate, otr.PartitionId, otr);
            }

            return new OkObjectResult(new GenericAddResponse());
        }

        /// <summary>
        /// This is the floor counterpart of the door create: it resolves each floor, checks its
        /// limit and overlaps, adds the entry, saves once and then runs the partition step.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.OTRFloorsCreate)]
        [HttpPost("/api/OneTimeRunTimeZones/Floors")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddFloorOTRTimeZone request)
        {
            if (!ValidateModelState(out ActionResult res))
                return res;
            
            var db = await GetDb();
            var session = await GetAdminSession();
            // An absent or empty floor list is rejected before the loop.
            if (request.Floors == null || request.Floors.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.FloorsRequired));
            
            List<FloorOneTimeRunTimeZone> addedOTR = new List<FloorOneTimeRunTimeZone>();
            foreach (FloorSelections floorEntry in request.Floors)
            {
                // The floor is looked up here; its existing overrides are loaded by a separate
                // query below for the limit and overlap checks.
                var grp = await db.Sites
                    .Include("Panels.Elevators.Floors.OTRTimeZones")
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.OTRFloorsCreate)
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .Where(t => t is ElevatorPanel)
                    .Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators)
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Floors)
                    .FilterSoftDeleted()
                    .Distinct()
                    .Where(a => a.Id == floorEntry.Id)
                    .Select(c => new { floor = c, partitionId = c.Parent.ParentPanel.Site.PartitionId })
                    .FirstOrDefaultAsync();

                // An unknown floor, or one outside the filters, ends the request before anything
                // is saved.
                if (grp == null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.FloorNotFound));

                var floor = grp.floor;
                // Selects existing entries through the Floor navigation's Id, not through a
                // foreign-key column.
                var floorOtrs = await db.FloorOneTimeRunTimeZones.FilterSoftDeleted().Where(a => a.Floor.Id == floor.Id).ToListAsync();

                // The count is the same as for doors: entries with StopTime at or after now,
                // refused at 32.
                if (floorOtrs.Where(a => a.StopTime >= _timeProvider.UtcNow()).Count() >= 32)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTRMaxCount, 64)));
                
                // This is the same closed-range test used for doors. Touching endpoints count as
                // an overlap, and soft-deleted rows are excluded.
                var existingOtr = floorOtrs.Where(a => a.StartTime <= request.StopTime && request.StartTime <= a.StopTime && a.DeletedOn == null);
                
                if (existingOtr.Any())
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTROverlap, floor.Name)));
                
                // PartitionId comes from the site above the floor's elevator panel.
                var otr = new FloorOneTimeRunTimeZone
                {
                    Description = request.Description,
                    Floor = floor,
                    Name = request.Name,
                    StartTime = request.StartTime,
                    StopTime = request.StopTime,
                    TimeSpanState = floorEntry.Mode,
                    PartitionId = grp.partitionId
                };
                
                addedOTR.Add(otr);
                db.FloorOneTimeRunTimeZones.Add(otr);
                _adminActivityFactory.Create(db, otr, ActivityType.Added);
            }
            // One save writes all new floor entries and their activity records.
            await db.SaveChangesAsync();

            // The partition step runs per entry with the OTRFloorsCreate permission, after the
            // save, for the same reason as in the door create.
            foreach (var otr in addedOTR)
            {
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.OTRFloorsCreate, otr.PartitionId, otr);
            }
            
            return new OkObjectResult(new GenericAddResponse());
        }
    }


}
