/*
 * Serves the REST endpoints that list, create, fetch, soft-delete, rename and re-time holiday
 * output time zones. Each action opens its own tenant database context and loads the admin
 * session, then narrows its query with FilterActorByPermission for the action's permission and
 * with FilterSoftDeleted. Any change is recorded through _adminActivityFactory before the single
 * SaveChangesAsync call, so the change and its activity entry are saved together. Adding creates
 * one zone per requested partition and then calls InclusivePartitionAdd for each saved zone.
 * Renames go through the model binder with ValidateUniqueName attached to Name, and deletion is
 * refused while a live holiday's IO group still points at the zone.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
    /// <summary>
    /// Every action needs a caller authenticated by one of the Cookies, apikey or odysseykey
    /// schemes.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class OutputHolidayTimeZonesController : SydeRo
    {
        /// <summary>
        /// Only forwards dependencies to SydeRo; the _adminActivityFactory and
        /// _privilegeCache fields used below come from there.
        /// </summary>
        public OutputHolidayTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager,
            dbLocator,
            linkingManager,
            adminActivityFactory,
            privilegeCache)
        {

        }

        /// <summary>
        /// Both routes share this action; on the plain route permission is null, and it is passed
        /// to FilterActorByPermission together with ViewOutputHolidayTimeZone.
        /// </summary>
        [HttpGet("/api/OutputHolidayTimeZones")]
        [HttpGet("/api/OutputHolidayTimeZones/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayOutputGroupTimeZone>>> QueryOutputHolidayTimezones([FromRoute] Permissions? permission,
            [FromQuery] GenericPagedRequest<HolidayOutputGroupTimeZone> request,
            [FromQuery] int? partitionId = null,
            CancellationToken ct = default)
        {
            // The context is disposed when the method returns, so nothing it tracks outlives the
            // request.
            using var db = await GetDb();

            var session = await GetAdminSession();

            var query = db.HolidayOutputGroupTimeZones
                .FilterActorByPermission(session, Permissions.View_Output_Holiday_TimeZones, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // The partition filter is applied after the permission and soft-delete filters; for
            // example, partitionId=3 narrows the already-permitted zones to those in partition 3.
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId);

            // Ascending Name is passed as the default ordering definition for the paged query.
            var result = await DefaultPagedResponse(query,
                request,
                ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(HolidayOutputGroupTimeZone.Name)));

            return new OkObjectResult(result);
        }

        [HttpPost("/api/OutputHolidayTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [RequiresAccessToAnyPartition(Permissions.Add_Output_Holiday_TimeZones)]
        public async Task<ActionResult<GenericAddResponse>> AddOutputHolidayTimeZone([FromBody] AddOutputHolidayTimeZone request)
        {
            // Model-state errors are returned before any database work starts.
            if (!ValidateModelState(out ActionResult response))
                return response;
            using var db = await GetDb();
            var session = await GetAdminSession();

            // A null or empty partition list is rejected, because one zone is created per listed
            // partition.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

            // Every listed partition is checked before any zone is built; on failure the response
            // is a not-found error naming PartitionIds.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Output_Holiday_TimeZones))
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            // Validate unique names before add
            var results = new List<HolidayOutputGroupTimeZone>();
            foreach (var partId in request.PartitionIds.Distinct())
            {
                // The name match ignores case through ToLower and only counts rows with DeletedOn
                // null, so a soft-deleted zone's name can be reused. An early return here leaves
                // nothing saved, because SaveChangesAsync runs only after the loop.
                bool nameInUse = await db.HolidayOutputGroupTimeZones.AnyAsync(a => a.PartitionId == partId
                        && a.DeletedOn == null
                        && a.Name.ToLower() == request.Name.ToLower());

                if (nameInUse)
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));

                // Each partition gets its own zone with its own copies of the spans; PartitionIds
                // [2,5] with three spans gives two zones and six span rows.
                var timeZone = new HolidayOutputGroupTimeZone(request.Name, request.Description)
                {
                    PartitionId = partId
                };
                foreach (var ts in request.TimeSpans)
                {
                    timeZone.TimeSpans.Add(new HolidayOutputGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));
                }
                db.HolidayOutputGroupTimeZones.Add(timeZone);
                results.Add(timeZone);
                // The activity entry is created before the save so it is written in the same
                // SaveChangesAsync as the zone.
                _adminActivityFactory.Create(db, timeZone, ActivityType.Added);
            }

            // Save the changes
            await db.SaveChangesAsync();

            // Assign this user to the timezones that they've created automatically for anything lower in the hierarchy
            foreach (var newTimeZone in results)
            {
                // This runs after the save, so each zone already carries its database Id and
                // PartitionId.
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Output_Holiday_TimeZones, newTimeZone.PartitionId, newTimeZone);
            }

            // The Ids are in the same order as the zones were built, which follows PartitionIds.
            return new OkObjectResult(new GenericMultiAddResponse()
            {
                Ids = results.Select(e => e.Id),
            });
        }

        [RequiresAccessToAnyPartition(Permissions.View_Output_Holiday_TimeZones)]
        [HttpGet("/api/OutputHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<HolidayOutputGroupTimeZone>>> FindOutputHolidayTimeZone([FromRoute] int id,
            CancellationToken ct = default)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // TimeSpans are loaded so the response includes them. An unknown id, a zone hidden by
            // permission and a soft-deleted zone all produce the same not-found result.
            var timeZone = await db.HolidayOutputGroupTimeZones
                .Include(e => e.TimeSpans)
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.View_Output_Holiday_TimeZones)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(ct);

            if (timeZone == null)
                return ReturnNotFoundError(nameof(id), id);

            return new OkObjectResult(new GenericFindResponse<HolidayOutputGroupTimeZone>(timeZone));
        }

        [RequiresAccessToAnyPartition(Permissions.Delete_Output_Holiday_TimeZones)]
        [HttpDelete("/api/OutputHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteOutputHolidayTimeZone([FromRoute] int id)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Ensure they have access to this record. If so, return it to us for work
            var result = await db.HolidayOutputGroupTimeZones
                .Where(e => e.Id == id)
                .FilterActorByPermission(session, Permissions.Delete_Output_Holiday_TimeZones)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            // A missing id, a zone the caller may not remove and an already-deleted zone are
            // indistinguishable here.
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Holidays are flattened into their HolidayIOGroups. Any group on a holiday with
            // DeletedOn null whose OutputTimeZoneId equals this zone blocks the delete, while
            // groups on soft-deleted holidays do not.
            bool usedByTimeAccess = await db.Holidays
                .SelectMany(holiday => holiday.HolidayIOGroups, (holiday, h1) => new
                {
                    holiday,
                    h1
                })
                .Where(e => e.holiday.DeletedOn == null
                        && e.h1.OutputTimeZoneId == result.Id)
                .Select(e => e.h1)
                .AnyAsync();

            if (usedByTimeAccess)
                return await ReturnValidationError(id, new ValidationResult(Validation.HolidayTimeZoneInUse, new[] { nameof(HolidayOutputGroupTimeZone.Id) }));

            // The zone is marked rather than removed, so the DeletedOn and FilterSoftDeleted
            // checks elsewhere in this controller exclude it from then on.
            result.DoSoftDelete();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Output_Holiday_TimeZones)]
        [HttpPut("/api/OutputHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputHolidayTimeZone([FromRoute] int id,
            [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Ensure they have access to this record. If so, return it to us for work
            var result = await db.HolidayOutputGroupTimeZones
                .FilterActorByPermission(session, Permissions.Edit_Output_Holiday_TimeZones)
                .Where(e => e.Id == id)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Copies the requested property values onto the tracked entity, with
            // ValidateUniqueName registered as the extra check for Name.
            await ModelBinder.ModelBinder.Bind(result,
                request.Properties,
                db,
                ModelBinderCustomCheck<HolidayOutputGroupTimeZone, MainDatabaseContext>.Create(e => e.Name, ValidateUniqueName));

            // When validation fails the method returns before saving, so the bound changes are
            // dropped when the context is disposed.
            if (!Validate(result))
            {
                return await ReturnValidationError(request,
                LastValidationResults.ToArray());
            }

            _adminActivityFactory.Create(db, result, ActivityType.Updated);
            // Changes reports the count returned by SaveChangesAsync for this context.
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse()
            {
                Changes = changeCount,
                Id = id
            });
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Output_Holiday_TimeZones)]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [HttpPut("/api/OutputHolidayTimeZones/{id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputHolidayTimeSpans([FromRoute] int id,
            [FromBody] UpdateOutputHolidayTimeSpans request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Ensure they have access to this record. If so, return it to us for work
            var result = await db.HolidayOutputGroupTimeZones
                .Include(e => e.TimeSpans)
                .FilterActorByPermission(session, Permissions.Edit_Output_Holiday_TimeZones)
                .Where(e => e.Id == id)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Remove
            foreach(var existingTs in result.TimeSpans.ToList())
            {
                db.HolidayOutputGroupTimeSpans.Remove(existingTs);
            }
            result.TimeSpans.Clear();

            // Add the new
            foreach (var tempTs in request.TimeSpans)
            {
                // The request fully replaces the spans rather than merging them; an empty
                // TimeSpans list leaves the zone with no spans, subject to Validate.
                result.TimeSpans.Add(new HolidayOutputGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));
            }

            // A failure here returns before saving, so neither the removals nor the additions are
            // persisted.
            if (!Validate(result))
            {
                return await ReturnValidationError(request,
                LastValidationResults.ToArray());
            }

            _adminActivityFactory.Create(db, result, ActivityType.Updated);
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse()
            {
                Changes = changeCount,
                Id = id
            });
        }

        /// <summary>
        /// Returns Success when value is null or not a string. Otherwise it lowercases the name and
        /// looks for another live zone in the record's partition with the same lowercased name. For
        /// example, if another zone in partition 4 is named "Summer", renaming this one to "SUMMER"
        /// gives "summer", which matches and yields NameInUse on Name.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayOutputGroupTimeZone record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                bool conflicts = await db.HolidayOutputGroupTimeZones.AnyAsync(a => a.PartitionId == record.PartitionId
                        && a.Id != record.Id
                        && a.DeletedOn == null
                        && a.Name.ToLower() == newName);

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(HolidayOutputGroupTimeZone.Name) });
            }

            return ValidationResult.Success;
        }
    }
}
