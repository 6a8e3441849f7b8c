/*
 * Serves HTTP endpoints that read and change door time zones and their time spans in a tenant
 * database. Each request opens its own context through GetDb and resolves the admin session
 * through GetAdminSession. Reads keep only rows the session may see under a permission and drop
 * soft-deleted rows; two endpoints further keep only zones whose every span uses a mode from a
 * fixed set for one lock family. Writes validate, queue an admin activity record on the same
 * context so that one SaveChangesAsync stores both, and only after saving notify the access point
 * link. Deletes are soft and are refused while any live door still points at the zone.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
    /// <summary>
    /// Requests may authenticate with any of the three listed schemes; per-endpoint permission
    /// checks come from the RequiresAccessToAnyPartition attributes and the FilterActorByPermission
    /// calls.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class DoorTimeZonesController : SydeRo
    {
        /// <summary>
        /// Link used to push time zone additions, edits and deletions on to the lock service,
        /// always after the database save has finished.
        /// </summary>
        private readonly IDSRAccessPointLink _dsrAccessPointLink;

        /// <summary>
        /// The shared dependencies go to SydeRo, which the later calls reach as GetDb,
        /// _adminActivityFactory and _privilegeCache; only the access point link is kept here.
        /// </summary>
        public DoorTimeZonesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache, IDSRAccessPointLink dsrAccessPointLink)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _dsrAccessPointLink = dsrAccessPointLink;
        }

        /// <summary>
        /// Both routes reach this method; on the plain route permission is null, and on the second
        /// route it is passed to FilterActorByPermission together with ViewDoorTimeZones.
        /// </summary>
        [HttpGet("/api/DoorTimeZones")]
        [HttpGet("/api/DoorTimeZones/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<DoorTimeZone>>> QueryDoorTimeZones([FromRoute] Permissions? permission, [FromQuery] QueryDoorTimeZones request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The query is composed but not run yet, so the optional partition filter below is
            // still translated into the same database query.
            IQueryable<DoorTimeZone> query = db.DoorTimeZones
                .FilterActorByPermission(session, Permissions.View_Door_TimeZones, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // A missing PartitionId returns zones from every partition the session can view.
            if (request.PartitionId.HasValue)
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);

            // Use pagination helper with consistent OrderBy
            var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));

            // The response holds one page sorted by Name ascending unless the request asks for
            // another order.
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Lists the zones in one partition that fit this lock family: a zone is kept only when
        /// every one of its spans is Free, NotControlained, SecureEntry or SecureExit.
        /// </summary>
        [HttpGet("/api/DoorTimeZones/Schlage/{PartitionId}")]
        public async Task<IActionResult> QuerySchlageTimeZones([FromRoute] int PartitionId , [FromQuery] GenericPagedRequest<DoorTimeZone> request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // TimeSpans must be included because the mode test below runs in memory on the loaded
            // spans; without the Include each zone's span collection would hold no rows to test.
            var query = await db.DoorTimeZones
                .Include(e => e.TimeSpans)
                .Where(e => e.PartitionId == PartitionId)
                .FilterActorByPermission(session, Permissions.View_Door_TimeZones)
                .FilterSoftDeleted()
                .ToListAsync();

            var result = new List<DoorTimeZone> { };

            foreach (var item in query)
            {
                // AllClear turns true as soon as one span has a mode outside the set, and that
                // zone is then left out. For example, spans Free and SecureExit keep the zone,
                // while Free plus one span in any other mode drops it.
                var AllClear = false;
                foreach( var timeSpan in item.TimeSpans)
                {
                    if (timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.Free && 
                        timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.NotControlained &&
                        timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.SecureEntry &&
                        timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.SecureExit)
                    {
                        AllClear = true;
                        break;
                    }
                }

                // A zone with no spans never enters the inner loop, so AllClear stays false and
                // the zone is listed.
                if(AllClear == false)
                    result.Add(item);
            }

            // The filtered list is paged in memory through AsQueryable, using the same Name
            // ordering as the main query.
            var response = await DefaultPagedResponse(result.AsQueryable(), request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));

            return new OkObjectResult(response);
        }

        /// <summary>
        /// Same filter as the Schlage listing, except that FreeForAST is also an accepted mode.
        /// </summary>
        [HttpGet("/api/DoorTimeZones/Assa/{PartitionId}")]
        public async Task<IActionResult> QueryAssaTimeZones([FromRoute] int PartitionId, [FromQuery] GenericPagedRequest<DoorTimeZone> request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var query = await db.DoorTimeZones
                .Include(e => e.TimeSpans)
                .Where(e => e.PartitionId == PartitionId)
                .FilterActorByPermission(session, Permissions.View_Door_TimeZones)
                .FilterSoftDeleted()
                .ToListAsync();

            var result = new List<DoorTimeZone> { };

            foreach (var item in query)
            {
                // AllClear marks a span outside the accepted modes; the first such span ends the
                // inner loop.
                var AllClear = false;
                foreach (var timeSpan in item.TimeSpans)
                {
                    if (timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.Free &&
                        timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.FreeForAST &&
                        timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.NotControlained &&
                        timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.SecureEntry &&
                        timeSpan.TimeSpanState != Controllers.Gen1.Abstract.DoorTimeZoneMode.SecureExit)
                    {
                        AllClear = true;
                        break;
                    }
                }

                if (AllClear == false)
                    result.Add(item);
            }

            // The whole filtered list is returned as a plain array rather than a paged response.
            return Ok(result);
        }

        [RequiresAccessToAnyPartition(Permissions.View_Door_TimeZones)]
        [HttpGet("/api/DoorTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<DoorTimeZone>>> FindDoorTimeZone([FromRoute] int id, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Spans are included so the caller gets the full schedule. A zone that exists but is
            // soft-deleted or outside the session's permission gives the same 404 as a missing id.
            var timeZone = await db.DoorTimeZones
                .Include(e => e.TimeSpans)
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.View_Door_TimeZones)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(ct);
            if (timeZone == null)
                return ReturnNotFoundError(nameof(id), id);

            return new OkObjectResult(new GenericFindResponse<DoorTimeZone>(timeZone));
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Door_TimeZones)]
        [HttpPut("/api/DoorTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The zone is loaded without its spans, because this endpoint only binds the zone's
            // own properties.
            var result = await db.DoorTimeZones.Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.Edit_Door_TimeZones)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Applies the requested property changes onto the tracked entity. A change to Name
            // first passes through ValidateUniqueName, which rejects a name already used in the
            // zone's partition.
            await ProtectorNet.ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                ModelBinderCustomCheck<DoorTimeZone, MainDatabaseContext>.Create(
                    a => a.Name, ValidateUniqueName)
            );

            // On validation failure nothing is saved, since SaveChangesAsync is never reached and
            // the context is disposed with the request.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            // The activity entry is added to the same context, so the change and its audit record
            // are written in one save.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Door_TimeZones)]
        [HttpPut("/api/DoorTimeZones/{id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorTimeSpans([FromRoute] int id, [FromBody] UpdateDoorTimeSpans request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Existing spans are loaded so they can be deleted; without the Include the old rows
            // would not be tracked and would stay in the database.
            var result = await db.DoorTimeZones.Include(e => e.TimeSpans).Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.Edit_Door_TimeZones)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // ToList takes a copy first, because removing tracked spans from the set can also
            // change the navigation collection being enumerated.
            foreach (var existingTs in result.TimeSpans.ToList())
                db.DoorTimeSpans.Remove(existingTs);

            // After the old rows are marked deleted, the collection is rebuilt only from the
            // request, so the request fully replaces the schedule. An empty TimeSpans list leaves
            // the zone with no spans.
            result.TimeSpans.Clear();
            foreach (var tempTs in request.TimeSpans)
                result.TimeSpans.Add(new DoorTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            var changeCount = await db.SaveChangesAsync();

            // Runs only after the save succeeds, so the lock service is told about the zone after
            // its new spans are stored; this call passes true, whereas creation passes false.
            await _dsrAccessPointLink.AddOrModifyDoorTimeZone(session.TenantId, result.Id, result.PartitionId, true);

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }

        [RequiresAccessToAnyPartition(Permissions.Add_Door_TimeZones)]
        [HttpPost("/api/DoorTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddDoorTimeZone([FromBody] AddDoorTimeZone request)
        {
            // Model-state errors from binding the request body return before any database work.
            if (!ValidateModelState(out var errResult))
                return errResult;

            using var db = await GetDb();
            var session = await GetAdminSession();

            // According to specification this property is mandatory. However, it is possible
            // that old clients will do not provide it -> plz handle the situation gracefully.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));

            // Fails with not found unless the session may add time zones in the selected
            // partitions.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Door_TimeZones))
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            // One separate zone is created per partition, each with its own copy of the name,
            // description and spans.
            var newRecords = new List<DoorTimeZone>();
            foreach(var partId in request.PartitionIds)
            {
                // Names are compared case-insensitively among non-deleted zones in the same
                // partition, so "Night" clashes with an existing "night". Any clash returns before
                // SaveChangesAsync, so no zone from this request is stored.
                if (db.DoorTimeZones.Any(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(request.Name) }));

                var result = new DoorTimeZone(request.Name, request.Description)
                {
                    PartitionId = partId,
                }; 
                foreach (var a in request.TimeSpans)
                    result.TimeSpans.Add(new DoorTimeSpan(a.DayOfWeek, a.StartTime, a.StopTime, a.Mode));

                db.DoorTimeZones.Add(result);
                newRecords.Add(result);

                _adminActivityFactory.Create(db, result, ActivityType.Added);
            }

            // All new zones and their activity records are written in a single save.
            await db.SaveChangesAsync();

            // Runs after the save, so each new record already holds its stored Id when it is
            // passed on.
            foreach (var n in newRecords)
           
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Door_TimeZones, n.PartitionId, n);
            
            
            // Uses the Ids assigned by the save; the returned Ids list them in request partition
            // order.
            foreach(var n in newRecords)
                await _dsrAccessPointLink.AddOrModifyDoorTimeZone(session.TenantId, n.Id, n.PartitionId, false);


            return new OkObjectResult(new GenericMultiAddResponse { Ids = newRecords.Select(e => e.Id) });
        }

        [RequiresAccessToAnyPartition(Permissions.Delete_Door_TimeZones)]
        [HttpDelete("/api/DoorTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorTimeZone([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var timezone = await db.DoorTimeZones.Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.Delete_Door_TimeZones)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();
            if (timezone == null)
                return ReturnNotFoundError(nameof(id), id);

            // Only non-deleted doors of the session's customer count as users, so a zone
            // referenced only by soft-deleted doors may still be deleted.
            var inUse = await db.Doors.BindCustomer(session.CustomerId).FilterSoftDeleted().Where(a => a.DoorTimeZoneId == timezone.Id).AnyAsync();

            if (inUse)
                return await ReturnValidationError(id, new[] { new ValidationResult(Lang.Validation.TimeZoneInUse, new[] { nameof(DoorTimeZone.Id) }) });

            // The row is marked deleted rather than removed, so the query filters and the name
            // checks, which skip rows with DeletedOn set, stop seeing it.
            timezone.DoSoftDelete();
            _adminActivityFactory.Create(db, timezone, ActivityType.Deleted);
            await db.SaveChangesAsync();

            // Tells the lock service about the deletion only after the soft delete is saved.
            _dsrAccessPointLink.DeleteDoorTimeZone(session.TenantId, timezone.PartitionId, timezone.Id);

            return new OkObjectResult(new GenericDeleteResponse());
        }

        /// <summary>
        /// Custom check used by the model binder for Name. Values that are not strings pass through
        /// as Success; a string fails when any other non-deleted zone in the record's partition already
        /// has that name, compared in lower case.
        /// </summary>
        private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, DoorTimeZone record, PropertyInfo property, object? value)
        {
            if (value is string newName)
            {
                newName = newName.ToLower();
                var conflicts = await db.DoorTimeZones.Where(a => a.PartitionId == record.PartitionId 
                    && a.Id != record.Id
                    && a.DeletedOn == null
                    && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(DoorTimeZone.Name) });
            }
            return ValidationResult.Success;
        }
    }
}
