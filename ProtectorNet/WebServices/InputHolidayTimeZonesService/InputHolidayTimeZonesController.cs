/*
 * Serves the REST endpoints for holiday input-group time zones. Each action opens a tenant
 * database context with GetDb and reads the admin session. It then narrows
 * HolidayInputGroupTimeZones by the session's permission and by FilterSoftDeleted before acting on
 * the set. Reads return a paged list or a single zone; writes stage their entity changes and an
 * admin-activity record on the same context and commit them together with SaveChangesAsync. Name
 * uniqueness is checked against lower-cased names of undeleted zones in the same partition, both
 * on add and when a rename arrives through the model binder. Deletion only marks a zone as
 * soft-deleted, and only when no undeleted holiday's IO group still refers to it.
 */
using ProtectorNet.ACE;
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
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using ProtectorNet.Lang;


namespace ProtectorNet.WebServices.InputHolidayTimeZonesService
{
    /// <summary>
    /// Any one of the three listed schemes authenticates the caller; permission and partition
    /// checks are made per action.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class InputHolidayTimeZonesController : SydeRo
    {
        /// <summary>
        /// Every service is passed to SydeRo; the actions below use its
        /// _adminActivityFactory and _privilegeCache fields along with GetDb and GetAdminSession.
        /// </summary>
        public InputHolidayTimeZonesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        /// <summary>
        /// Both routes reach this action; on the plain route permission stays null, so
        /// FilterActorByPermission is given only the default HolidayInputTimeZonesView.
        /// </summary>
        [HttpGet("/api/InputHolidayTimeZones")]
        [HttpGet("/api/InputHolidayTimeZones/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayInputGroupTimeZone>>> Get(
            [FromRoute] Permissions? permission,
            [FromQuery] GenericPagedRequest<HolidayInputGroupTimeZone> request,
            [FromQuery] int? partitionId = null,
            CancellationToken ct = default)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // Order of filters: rows the session may see, then rows not soft-deleted, then the
            // client's optional filter from the request.
            var query = db.HolidayInputGroupTimeZones.FilterActorByPermission(
                    session,
                    Permissions.View_Input_Holiday_TimeZones,
                    permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);
            // Narrows only when the query string supplies partitionId; for example ?partitionId=3
            // keeps only zones whose PartitionId is 3.
            if(partitionId.HasValue) query = query.Where(e => e.PartitionId == partitionId.Value);
            // Name ascending is passed to DefaultPagedResponse as the default ordering for the
            // page.
            return new OkObjectResult(
                await DefaultPagedResponse(
                    query,
                    request,
                    ct,
                    new OrderByDefinition(OrderByDirection.Ascending, "Name")
                )
            );
        }

        /// <summary>
        /// Single lookup; Include loads TimeSpans so the returned zone carries its spans.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.View_Input_Holiday_TimeZones)]
        [HttpGet("/api/InputHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<HolidayInputGroupTimeZone>>> Get(
            [FromRoute] int id,
            CancellationToken ct = default
        )
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            var timeZone = await db.HolidayInputGroupTimeZones
                .Include(e => e.TimeSpans)
                .FilterActorByPermission(session, Permissions.View_Input_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);
            // A missing id, a soft-deleted zone and a zone the session cannot see all give the
            // same not-found response.
            if (timeZone == null) return ReturnNotFoundError(nameof(id), id);
            return new OkObjectResult(new GenericFindResponse<HolidayInputGroupTimeZone>(timeZone));
        }

        [RequiresAccessToAnyPartition(Permissions.Add_Input_Holiday_TimeZones)]
        [HttpPost("/api/InputHolidayTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddInputHolidayTimeZone(
            [FromBody] AddInputHolidayTimeZone request)
        {

            // Model-state errors return before any database context is opened.
            if (!ValidateModelState(out ActionResult ar))
                return ar;

            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // Both a null and an empty PartitionIds list are rejected with PartitionRequired.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));
            // A partition outside the session's HolidayInputTimeZonesAdd access is answered as not
            // found rather than as a validation error.
            if(!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Input_Holiday_TimeZones))
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);
            List<HolidayInputGroupTimeZone> newTimeZones = new();
            foreach(var partId in request.PartitionIds)
            {
                // Runs once per partition before that partition's zone is staged. If any partition
                // already has the name, the method returns before SaveChangesAsync and nothing
                // staged is saved. For example, with partitions [1, 2] and "Xmas" already in
                // partition 2, no zone is created in partition 1 either.
                if (await db.HolidayInputGroupTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                    return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));
                // Each partition gets its own zone entity holding its own new copies of the
                // requested time spans.
                var timeZone = new HolidayInputGroupTimeZone(request.Name, request.Description){PartitionId = partId};
                foreach (var ts in request.TimeSpans)
                    timeZone.TimeSpans.Add(new HolidayInputGroupTimeSpan(
                        ts.StartTime,
                        ts.StopTime,
                        ts.Mode
                    ));
                db.HolidayInputGroupTimeZones.Add(timeZone);
                newTimeZones.Add(timeZone);
                // The activity record is staged on the same context, so it is written in the same
                // SaveChangesAsync as the zone.
                _adminActivityFactory.Create(db, timeZone, ActivityType.Added);

            }
            // One save writes every zone and assigns their Ids, which InclusivePartitionAdd and
            // the response both need afterwards.
            await db.SaveChangesAsync();
            // Runs only after the save, once per new zone, using that zone's own PartitionId.
            foreach (var timeZone in newTimeZones)
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Input_Holiday_TimeZones, timeZone.PartitionId,
                    timeZone);
            // Ids come back in the same order as request.PartitionIds.
            return new OkObjectResult(new GenericMultiAddResponse()
            {
                Ids = newTimeZones.Select(e => e.Id)
            });
        }

        /// <summary>
        /// Updates scalar properties named in request.Properties; time spans are replaced by the
        /// separate TimeSpans endpoint.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Edit_Input_Holiday_TimeZones)]
        [HttpPut("/api/InputHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateInputHolidayTimeZone(
            [FromRoute] int id,
            [FromBody] GenericUpdateRequest request)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            var result = await db.HolidayInputGroupTimeZones.FilterActorByPermission(session,Permissions.Edit_Input_Holiday_TimeZones)
                                                            .FilterSoftDeleted()
                                                            .Where(e => e.Id == id)
                                                            .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // The binder applies the requested properties to the tracked entity; a change to Name
            // is first checked by ValidateUniqueName.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                ModelBinderCustomCheck<HolidayInputGroupTimeZone, MainDatabaseContext>.Create(
                    a => a.Name,
                    ValidateUniqueName
                )
            );
            // Validation runs on the bound entity; on failure the method returns before
            // SaveChangesAsync, so the tracked changes are never saved.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // changeCount is the number of rows SaveChangesAsync wrote, which includes the
            // activity record.
            var changeCount = await db.SaveChangesAsync();


            return new OkObjectResult(new GenericUpdateResponse()
            {
                Changes = changeCount,
                Id = id
            });
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Input_Holiday_TimeZones)]
        [HttpPut("/api/InputHolidayTimeZones/{id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateInputHolidayTimeSpans(
            [FromRoute] int id,
            [FromBody] UpdateInputHolidayTimeSpans request)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Include is needed so the existing spans are tracked and can be marked for removal
            // below.
            var result = await db.HolidayInputGroupTimeZones
                .Include(e => e.TimeSpans)
                .FilterActorByPermission(session, Permissions.Edit_Input_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // Clear current TimeSpans
            foreach (var existingTs in result.TimeSpans.ToList())
                db.HolidayInputGroupTimeSpans.Remove(existingTs);
            // Removing through the DbSet marks the rows deleted, and clearing the collection stops
            // the navigation from still holding them when the new spans are added.
            result.TimeSpans.Clear();

            // Add new TimeSpans from request
            foreach (var tempTs in request.TimeSpans)
                result.TimeSpans.Add(new HolidayInputGroupTimeSpan(
                    tempTs.StartTime,
                    tempTs.StopTime,
                    tempTs.Mode
                ));

            // Validation sees only the replacement spans; on failure the method returns before
            // saving, so the old spans stay in the database.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            // Logged as a modify activity, the same type the property update uses.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // The count covers deleted spans, inserted spans and the activity record together.
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse()
            {
                Changes = changeCount,
                Id = id
            });
        }

        /// <summary>
        /// Soft-deletes a zone after confirming that no active holiday depends on it.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Delete_Input_Holiday_TimeZones)]
        [HttpDelete("/api/InputHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> Delete(
        [FromRoute] int id)
        {
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();


            // The zone must be visible under HolidayInputTimeZonesDelete and not already
            // soft-deleted.
            var result = await db.HolidayInputGroupTimeZones.FilterActorByPermission(session,Permissions.Delete_Input_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id).FirstOrDefaultAsync();
            
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Pairs each holiday with each of its IO groups, keeps pairs whose holiday has no
            // DeletedOn and whose group's InputTimeZoneId is this zone, and asks whether any pair
            // exists.
            var isTimeZoneInUse = await db.Holidays.SelectMany(holiday => holiday.HolidayIOGroups, (holiday, h1) => new { holiday, h1 })
                                                    .Where(holiday => holiday.holiday.DeletedOn == null
                                                  && holiday.h1.InputTimeZoneId == result.Id)
                                                    .Select(holiday => holiday.h1)
                                                    .AnyAsync();
            if (isTimeZoneInUse)
                return await ReturnValidationError(id,new ValidationResult(Validation.HolidayTimeZoneInUse, new[] { nameof(result.Id) }));

            // The row stays in the table; FilterSoftDeleted hides it from every action in this
            // controller from now on.
            result.DoSoftDelete();

            // The activity is staged before the save so that the delete and its record are
            // committed together.
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Called by the model binder with the proposed Name value; it returns a ValidationResult
        /// on conflict and Success otherwise.
        /// </summary>
        private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HolidayInputGroupTimeZone record, PropertyInfo property, object? value)
        {
            string? newName = value as string;

            // A null or non-string value skips the database check and counts as success.
            if (newName != null)
            {
                newName = newName.ToLower();

                // Compares lower-cased names among undeleted zones in the record's current
                // partition, the same rule AddInputHolidayTimeZone applies per partition.
                bool conflicts = await db.HolidayInputGroupTimeZones
                    .Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(record.Name) });
            }

            return ValidationResult.Success;
        }
    }
}
