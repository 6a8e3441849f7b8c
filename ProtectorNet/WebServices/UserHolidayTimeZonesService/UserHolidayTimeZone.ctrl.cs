/*
 * Serves REST endpoints that list, fetch, create, edit and delete holiday time zones for user
 * groups, and replace their time spans. Each action first gets the tenant database and the admin
 * session from the base class, then narrows the zone set by permission and hides soft-deleted rows
 * before it acts. Creating does not insert rows: for each requested partition it revives a
 * soft-deleted zone and overwrites its name, description and spans. Deleting is refused while a
 * live holiday still uses the zone. Each write records an admin activity entry, and that entry is
 * saved by the same SaveChangesAsync call as the change.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Tools.LinkerQueryProtector;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using System.Threading;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Documentation;
using ProtectorNet.WebAPI.Exceptions;

namespace ProtectorNet.WebServices.UserHolidayTimeZonesService
{
    /// <summary>
    /// Either cookie or API-key authentication admits a caller; the per-action attributes and the
    /// permission filters then limit what that caller can reach.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ProtectorNet.ServiceDescription("User Holiday Timezone Service", "Manage user holiday time zones")]
    public class UserHolidayTimeZonesController : SydeRo
    {
        // Using Startup DI Injection
        public UserHolidayTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }


        /// <summary>
        /// Query, Sort, Page target group timezones
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="request"></param>
        /// <param name="partitionId"></param>
        /// <param name="ct"></param>
        [HttpGet("/api/UserHolidayTimeZones")]
        [HttpGet("/api/UserHolidayTimeZones/ByPrivilege/{Permission}")]
        [ProtectorNet.ServiceReturnType(typeof(GenericPagedResponse<HolidayUserGroupTimeZone>))]
        public async Task<ActionResult<GenericPagedResponse<HolidayUserGroupTimeZone>>> QueryUserHolidayTimeZones([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<HolidayUserGroupTimeZone> request, [FromQuery] int? partitionId = null, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // On the plain route the permission is null; on the ByPrivilege route the permission
            // from the route is passed along with the view permission.
            var query = db.HolidayUserGroupTimeZones.FilterActorByPermission(session, Permissions.View_User_Holiday_TimeZones, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // Without partitionId, zones from every partition that passes the permission filter
            // are returned.
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // Results are sorted by Name ascending by default, so a request with no sort still
            // pages in a stable order.
            var result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(HolidayUserGroupTimeZone.Name)));

            return Ok(result);
        }


        /// <summary>
        /// Return the specified timezone resource
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ct"></param>
        [HttpGet("/api/UserHolidayTimeZones/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.View_User_Holiday_TimeZones)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<HolidayUserGroupTimeZone>>> FindUserHolidayTimeZone([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Only this lookup loads TimeSpans, so a single zone comes back with its spans and the
            // list endpoint does not. A missing id, a soft-deleted id and an id hidden by
            // permission all give the same 404.
            var timeZone = await db.HolidayUserGroupTimeZones.Include(e => e.TimeSpans).FilterActorByPermission(session, Permissions.View_User_Holiday_TimeZones)
                .FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync(ct);

            if (timeZone == null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<HolidayUserGroupTimeZone>(timeZone));
        }


        /// <summary>
        /// Create a new timezone resource
        /// </summary>
        /// <param name="request"></param>
        [RequiresAccessToAnyPartition(Permissions.Add_User_Holiday_TimeZones)]
        [HttpPost("/api/UserHolidayTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddUserHolidayTimeZone([FromBody] AddUserHolidayTimeZone request)
        {
            ActionResult requestParameterValidation = null;
            // ValidateModelState fills requestParameterValidation with the error response when the
            // bound body is invalid.
            if (!ValidateModelState(ref requestParameterValidation))
                return requestParameterValidation;

            var db = await GetDb();

            var session = await GetAdminSession();

            // An absent or empty partition list is rejected before anything is read or changed.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

            var partitionValidation = await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_User_Holiday_TimeZones);

            // A partition selection that fails the check is reported as not found, not as a
            // validation error.
            if (!partitionValidation)
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            var results = new List<HolidayUserGroupTimeZone>();

            foreach (var partId in request.PartitionIds)
            {
                // Names are unique per partition among live rows, compared case-insensitively. A
                // clash in any one partition rejects the whole request. Nothing from earlier
                // iterations is kept, because SaveChangesAsync runs only after the loop. A partition
                // listed twice clashes with the zone revived for it earlier in this request.
                if (results.Any(r => r.PartitionId == partId) || await db.HolidayUserGroupTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                    return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(AddHolidayGroup.Name) }));

                // The zone for this partition is the first soft-deleted row that the database
                // returns for it. If the partition has no such row, the whole request fails, so
                // the number of deleted rows limits how many zones a partition can gain.
                var originalTimeZone = await db.HolidayUserGroupTimeZones.Include(e => e.TimeSpans).Where(a => a.DeletedOn != null && a.PartitionId == partId)
                    .FirstOrDefaultAsync();

                if (originalTimeZone == null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.HolidayGroupNoneAvailable));

                // The old spans are marked for deletion through their own set, and the collection
                // is then cleared. Iterating a copy made with ToList means the loop does not walk
                // the collection while it changes.
                foreach (var ts in originalTimeZone.TimeSpans.ToList())
                    db.HolidayUserGroupTimeSpans.Remove(ts);

                originalTimeZone.TimeSpans.Clear();

                foreach (var tempTs in request.TimeSpans)
                    originalTimeZone.TimeSpans.Add(new HolidayUserGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

                // Clearing DeletedOn makes the row live again. PartitionId and Id are kept, so the
                // response returns the ids of existing rows.
                originalTimeZone.DeletedOn = null;
                originalTimeZone.Name = request.Name;
                originalTimeZone.Description = request.Description;

                results.Add(originalTimeZone);

                // The activity entry is only added to the context here. It is saved by the single
                // SaveChangesAsync below, together with the revived zones.
                _adminActivityFactory.Create(db, originalTimeZone, ActivityType.Added);
            }

            // One save commits every partition's zone at once. An early return inside the loop
            // therefore leaves nothing half-written.
            await db.SaveChangesAsync();

            // Partition access is granted for each zone only after the save succeeds, using that
            // zone's own partition.
            foreach (var newObject in results)
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_User_Holiday_TimeZones, newObject.PartitionId, (IActor)newObject);

            // The ids are listed in the same order as request.PartitionIds.
            return Ok(new GenericMultiAddResponse() { Ids = results.Select(e => e.Id) });
        }


        /// <summary>
        /// Update the specified timezone resource
        /// </summary>
        /// <param name="id"></param>
        /// <param name="request"></param>
        [RequiresAccessToAnyPartition(Permissions.Edit_User_Holiday_TimeZones)]
        [HttpPut("/api/UserHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateUserHolidayTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();


            var result = await db.HolidayUserGroupTimeZones.FilterActorByPermission(session, Permissions.Edit_User_Holiday_TimeZones)
                .FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Bind copies the requested properties onto the loaded zone. A change to Name also
            // runs ValidateUniqueName, so renaming the zone to a name a sibling already has is
            // caught here.
            await result.Bind(request.Properties, db,
                ModelBinderCustomCheck<HolidayUserGroupTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

            // On failure the method returns before SaveChangesAsync, so the bound changes are
            // never written.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            // The change count returned to the caller is whatever SaveChangesAsync reports, and
            // that can include the activity row.
            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }

        /// <summary>
        /// Replace the time spans of the specified timezone resource
        /// </summary>
        /// <param name="id"></param>
        /// <param name="request"></param>
        [RequiresAccessToAnyPartition(Permissions.Edit_User_Holiday_TimeZones)]
        [HttpPut("/api/UserHolidayTimeZones/{Id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateUserHolidayTimeSpans([FromRoute] int id, [FromBody] UpdateUserHolidayTimeSpans request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();


            // The spans must be loaded here so that the old ones can be found and removed below.
            var result = await db.HolidayUserGroupTimeZones.Include(e => e.TimeSpans).FilterActorByPermission(session, Permissions.Edit_User_Holiday_TimeZones)
                .FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            foreach (var existingTs in result.TimeSpans.ToList())
                db.HolidayUserGroupTimeSpans.Remove(existingTs);

            result.TimeSpans.Clear();

            // An empty request list leaves the zone with no spans unless Validate rejects it.
            foreach (var tempTs in request.TimeSpans)
                result.TimeSpans.Add(new HolidayUserGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

            // The span replacement is only tracked at this point; a validation failure returns
            // before anything is saved.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }



        /// <summary>
        /// Delete the specified timezone resource
        /// </summary>
        /// <param name="id"></param>
        [RequiresAccessToAnyPartition(Permissions.Delete_User_Holiday_TimeZones)]
        [HttpDelete("/api/UserHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            var db = await GetDb();

            var session = await GetAdminSession();

            var result = await db.HolidayUserGroupTimeZones.FilterActorByPermission(session, Permissions.Delete_User_Holiday_TimeZones)
                .FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // The zone counts as in use when any holiday that is not soft-deleted has a user group
            // whose TimeZoneId matches it. Holidays that are already deleted do not block removal.
            var inUse = await db.Holidays.SelectMany(holiday => holiday.HolidayUserGroups, (holiday, h1) => new { holiday, h1 }).Where(e => e.holiday.DeletedOn == null && e.h1.TimeZoneId == result.Id).Select(a => a.h1).AnyAsync();

            if (inUse)
                return await ReturnValidationError(id, new ValidationResult(Validation.HolidayGroupInUse, new[] { nameof(HolidayUserGroupTimeZone.Id) }));

            result.DoSoftDelete();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            // The soft delete and its activity entry are committed together in this one save.
            await db.SaveChangesAsync();

            return Ok(new GenericDeleteResponse(id));
        }


        /// <summary>
        /// Checks that a new name is free in the record's partition: it compares
        /// case-insensitively, counts only live rows, and leaves out the record itself. For
        /// example, renaming zone 7 in partition 2 to "Night" fails if another live zone in
        /// partition 2 is named "NIGHT", but passes if that name exists only in partition 3, or
        /// only on zone 7 itself. A value that is not a string passes.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayUserGroupTimeZone record, System.Reflection.PropertyInfo property, object value)
        {
            if(value is string newName)
            {
                // Lowercasing once, outside the query, lets it match the ToLower applied to each
                // stored name.
                newName = newName.ToLower();

                var conflicts = await db.HolidayUserGroupTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(AddHolidayGroup.Name) });
            }


            return ValidationResult.Success;
        }

    }
}
