/*
 * Serves REST endpoints that list, fetch, create, edit, replace the time spans of, and soft-delete
 * door time zones, all scoped by the caller's admin session. Every action first resolves the
 * tenant database and session, then narrows DoorTimeZones by permission and by the soft-delete
 * marker before reading or writing. Each write builds an admin activity entry on the same context
 * before SaveChangesAsync is called. Names must be unique, ignoring case, among undeleted zones in
 * one partition; add checks this directly and update checks it through a binder hook.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.AdminControllerTools;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
#pragma warning disable CS1591
    /// <summary>
    /// Either a cookie login or an API key is accepted for every action here.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class DoorTimeZonesController
        : SydeRo
    {
        public DoorTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        /// <summary>
        /// The plain route leaves permission null, while the ByPermission route fills it, and it is
        /// passed to the permission filter as ByPermission.
        /// </summary>
        [HttpGet("/api/DoorTimeZones")]
        [HttpGet("/api/DoorTimeZones/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<DoorTimeZone>>> QueryDoorTimeZones([FromRoute] Permissions? permission, [FromQuery] QueryDoorTimeZones request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The permission filter, then the soft-delete filter, then the caller's optional
            // filter are applied in turn.
            var query = db.DoorTimeZones.FilterActorByPermission(session,Permissions.View,ByPermission: permission).FilterSoftDeleted().OptionalFilter(request.Filter);

            // Partition narrowing happens only when a PartitionId is supplied; a null PartitionId
            // lists every partition the session may view.
            if (request.PartitionId != null)
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);

            // Paging is handled by DefaultPagedResponse, with ascending Name as the default order.
            var result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(DoorTimeZone.Name)));

            return Ok(result);
        }

        [RequiresAccessToAnyPartition(Permissions.View)]
        [HttpGet("/api/DoorTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<DoorTimeZone>>> FindDoorTimeZone([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // TimeSpans are loaded so the response carries them. A missing, hidden or soft-deleted
            // zone all give null here, so each gets the same 404.
            var timeZone = await db.DoorTimeZones.Include(e=>e.TimeSpans).Where(a=>a.Id == id).FilterActorByPermission(session, Permissions.View).FilterSoftDeleted().FirstOrDefaultAsync(ct);
            if (timeZone == null) return ReturnNotFoundError(nameof(id), id);

            //Operation Successful
            return Ok(new GenericFindResponse<DoorTimeZone>(timeZone));
        }

        [RequiresAccessToAnyPartition(Permissions.Add)]
        [HttpPost("/api/DoorTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddDoorTimeZone([FromBody] AddDoorTimeZone request)
        {
            // Model state is checked before any database work is done.
            if (!ValidateModelState(out var earlyResult))
                return earlyResult!;

            var db = await GetDb();
            var session = await GetAdminSession();

            // A null or empty partition list is rejected with PartitionRequired, since no zone
            // could be created.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));
            }

            // A partition the session cannot add to is reported as not found, not as a validation
            // error.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add))
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            var addedTimeZones = new List<DoorTimeZone>();

            // Each partition gets its own zone with the same name, description and spans; for
            // example, PartitionIds [3, 7] create two rows and return two Ids.
            foreach (var partId in request.PartitionIds)
            {
                // The first name clash ends the request before SaveChangesAsync, so zones built
                // for earlier partitions in the loop are not saved.
                if (db.DoorTimeZones.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).Any())
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));
                }

                var timeZone = new DoorTimeZone(request.Name, request.Description)
                {
                    PartitionId = partId
                };

                // New DoorTimeSpan objects are built for each zone, so no span instance is shared
                // between partitions.
                foreach (var requestedTs in request.TimeSpans)
                {
                    timeZone.TimeSpans.Add(new DoorTimeSpan(requestedTs.DayOfWeek, requestedTs.StartTime, requestedTs.StopTime, requestedTs.Mode));
                }
                
                db.DoorTimeZones.Add(timeZone);
                addedTimeZones.Add(timeZone);
                _adminActivityFactory.Create(db, timeZone, ActivityType.Added);
            }

            // Saving first gives each added zone its Id, which the partition step and the response
            // both read.
            await db.SaveChangesAsync();

            foreach (var t in addedTimeZones)
            {
                // Runs once for each saved zone, with that zone's own partition.
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add, t.PartitionId, t);
            }

            //Operation Successful
            return Ok(new GenericMultiAddResponse() { Ids = addedTimeZones.Select(e => e.Id) });
        }

        [RequiresAccessToAnyPartition(Permissions.Change)]
        [HttpPut("/api/DoorTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // TimeSpans are not loaded here, because this endpoint only binds scalar properties;
            // spans are changed through the TimeSpans endpoint.
            var result = await db.DoorTimeZones
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.Change)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            //Update propteries
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                ModelBinder.ModelBinderCustomCheck<DoorTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName)
            );

            // Validation runs on the entity after binding; on failure the method returns before
            // SaveChangesAsync is called.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            //Update database
            var changeCount = await db.SaveChangesAsync();

            //Operation Successful
            return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }

        [RequiresAccessToAnyPartition(Permissions.Change)]
        [HttpPut("/api/DoorTimeZones/{Id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorTimeSpans([FromRoute] int id, [FromBody] UpdateDoorTimeSpans request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

			// Existing spans are loaded so that they can be removed below.
			var result = await db.DoorTimeZones
                .Include(e=>e.TimeSpans)
                .FilterActorByPermission(session, Permissions.Change)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // ToList takes a copy so the navigation collection is not changed while it is being
            // enumerated. Removing each span through DoorTimeSpans deletes the rows instead of
            // only unlinking them.
            foreach(var existingTs in result.TimeSpans.ToList())
            {
                db.DoorTimeSpans.Remove(existingTs);
            }

            result.TimeSpans.Clear();

            // The spans are replaced as a whole set, so an empty request list leaves the zone with
            // no spans if Validate accepts that.
            foreach (var tempTs in request.TimeSpans)
                result.TimeSpans.Add(new DoorTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

            // Validation runs on the zone with its new spans, and a failure returns before
            // SaveChangesAsync is called.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            //Update database
            var changeCount = await db.SaveChangesAsync();

            //Operation Successful
            return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }

        [RequiresAccessToAnyPartition(Permissions.Delete)]
        [HttpDelete("/api/DoorTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorTimeZone([FromRoute] int id)
        {
            //Find record to delete
            var db = await GetDb();
            var session = await GetAdminSession();
            // The Delete permission is needed to find the zone, so a zone the session cannot
            // delete gets a 404.
            var result = await db.DoorTimeZones.Where(a => a.Id == id).FilterActorByPermission(session, Permissions.Delete).FilterSoftDeleted().FirstOrDefaultAsync();
            if (result == null) 
                return ReturnNotFoundError(nameof(id),id);

            // Deletion is refused with TimeZoneInUse while any undeleted door of this customer
            // still points at the zone.
            if (await db.Doors.BindCustomer(session.CustomerId).FilterSoftDeleted().AnyAsync(a => a.DoorTimeZoneId == result.Id))
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.TimeZoneInUse, new[] { "Id" }));
            }

            // The row is kept but marked deleted, so FilterSoftDeleted hides it from the other
            // endpoints.
            result.DoSoftDelete();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            //Update database
            await db.SaveChangesAsync();

            //Operation Successful
            return Ok(new GenericDeleteResponse());
        }

        /// <summary>
        /// Hook used by the model binder for Name on update. The comparison ignores case, stays in
        /// the record's partition, skips deleted rows and leaves out the record itself by Id, so
        /// renaming "Lobby" to "LOBBY" on the same zone is not a conflict.
        /// </summary>
        private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, DoorTimeZone record, PropertyInfo property, object? value)
        {
            if (value is string name)
            {
                name = name.ToLower();
                var conflicts = await db.DoorTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == name).AnyAsync();

                if (conflicts) return new ValidationResult(Validation.NameInUse, new[] { nameof(DoorTimeZone.Name) });
            }

            // A value that is not a string, or a name with no conflict, passes this check; any
            // other rules are left to Validate.
            return ValidationResult.Success;
        }
    }
#pragma warning restore CS1591
}
