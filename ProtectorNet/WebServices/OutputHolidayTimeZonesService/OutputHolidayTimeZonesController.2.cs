/*
 * Serves REST endpoints that list, fetch, create, edit, replace the time spans of, and soft-delete
 * holiday output group time zones. Each action gets the tenant database and admin session, narrows
 * the set by the session's permission for that action, and hides soft-deleted rows before acting.
 * Creation builds one record per distinct requested partition, saves them in one call, then
 * registers each with its partition. Each change logs an admin activity on the same context before
 * saving. Names must be unique, ignoring case, among live records of one partition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
    /// <summary>
    /// Callers must authenticate with either the cookie scheme or the apikey scheme; the activity
    /// factory and privilege cache used below are the ones passed through this constructor to the
    /// base class.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class OutputHolidayTimeZonesController : SydeRo
    {
        public OutputHolidayTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        /// <summary>
        /// On the first route permission is null, so only the ListAccess filter applies; the
        /// ByPrivilege route adds the route permission as an extra filter.
        /// </summary>
        [HttpGet("/api/OutputHolidayTimeZones")]
        [HttpGet("/api/OutputHolidayTimeZones/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayOutputGroupTimeZone>>> QueryOutputHolidayTimezones([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<HolidayOutputGroupTimeZone> request, [FromQuery] int? partitionId = null, CancellationToken ct = default)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            var query = db.HolidayOutputGroupTimeZones
                .FilterActorByPermission(session, Permissions.ListAccess, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // Applied after the permission filter, so the partition id can only narrow the visible
            // set, never widen it.
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // Name ascending is passed as the default ordering for the paged result.
            GenericPagedResponse<HolidayOutputGroupTimeZone> result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(HolidayOutputGroupTimeZone.Name)));

            return new OkObjectResult(result);
        }

        [RequiresAccessToAnyPartition(Permissions.ListAccess)]
        [HttpGet("/api/OutputHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<HolidayOutputGroupTimeZone>>> FindOutputHolidayTimeZone([FromRoute] int id, CancellationToken ct = default)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // TimeSpans is included so the response carries the spans. A missing, soft-deleted or
            // non-permitted id all give the same 404.
            HolidayOutputGroupTimeZone timeZone = await db.HolidayOutputGroupTimeZones
                .Include(e => e.TimeSpans)
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.ListAccess)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(ct);

            if (timeZone is null)
                return ReturnNotFoundError(nameof(id), id);

            return new OkObjectResult(new GenericFindResponse<HolidayOutputGroupTimeZone>(timeZone));
        }

        [RequiresAccessToAnyPartition(Permissions.AddAccess)]
        [HttpPost("/api/OutputHolidayTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddOutputHolidayTimeZone([FromBody] AddOutputHolidayTimeZone request)
        {
            // Bound-model errors are reported before the database is opened.
            if (!ValidateModelState(out BadRequestObjectResult errorResult))
                return errorResult;

            // We create a separate timezone for every partition
            // so we need to take note of each and check validation rules per-partition-timezone.
            MainDatabaseContext db = await GetDb();

            HCCustomSession session = await GetAdminSession();

            // A null or empty partition list is rejected before any partition or name check.
            if (request.PartitionIds is null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

            bool partitionValid;

            // Partitions the session cannot add to are reported as not found rather than as a
            // validation error.
            partitionValid = await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.AddAccess);
            if (!partitionValid)
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            List<HolidayOutputGroupTimeZone> created = new List<HolidayOutputGroupTimeZone>();

            // Distinct keeps duplicate ids from making twin records, e.g. [3, 3, 5] gives two time
            // zones, one in partition 3 and one in partition 5.
            foreach (int partId in request.PartitionIds.Distinct())
            {
                // The match ignores case and soft-deleted rows. A clash in any partition returns
                // before SaveChangesAsync, so none of the records built in earlier loop passes is
                // saved by this request.
                if (await db.HolidayOutputGroupTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                    return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new string[] { nameof(request.Name) }));

                HolidayOutputGroupTimeZone tempTimeZone = new HolidayOutputGroupTimeZone(request.Name, request.Description)
                {
                    PartitionId = partId
                };
                // Each partition's record gets its own new span objects built from the same
                // request spans.
                foreach (OutputHolidayTimeSpanRequest ts in request.TimeSpans)
                    tempTimeZone.TimeSpans.Add(new HolidayOutputGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));

                db.HolidayOutputGroupTimeZones.Add(tempTimeZone);
                created.Add(tempTimeZone);

                _adminActivityFactory.Create(db, tempTimeZone, ActivityType.Added);
            }

            // One save writes all records and gives them their Ids, which the partition
            // registration and the response both need.
            await db.SaveChangesAsync();

            // Runs only after the save, once per created record, with that record's own partition
            // and AddAccess.
            foreach (HolidayOutputGroupTimeZone tempTimeZone in created)
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.AddAccess, tempTimeZone.PartitionId, tempTimeZone);

            // Ids are listed in the order the distinct partitions appeared in the request.
            return new OkObjectResult(new GenericMultiAddResponse
            {
                Ids = created.Select(e => e.Id)
            });
        }

        [RequiresAccessToAnyPartition(Permissions.ModifyAccess)]
        [HttpPut("/api/OutputHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputHolidayTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Spans are not loaded here; this action changes only the properties named in the
            // request.
            HolidayOutputGroupTimeZone? result = await db.HolidayOutputGroupTimeZones
                .Where(e => e.Id == id)
                .FilterActorByPermission(session, Permissions.ModifyAccess)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (result is null)
                return ReturnNotFoundError(nameof(id), id);

            // Copies the requested property values onto the tracked entity; a change to Name is
            // first checked by ValidateUniqueName.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<HolidayOutputGroupTimeZone, MainDatabaseContext>.Create(a => a.Name!, ValidateUniqueName));

            // Validation covers the whole entity after binding; on failure nothing is saved,
            // though the entity stays changed in this context.
            if (!Validate(result))
            {
                ValidationResult[] validationResult = LastValidationResults!.ToArray();
                return await ReturnValidationError(request, validationResult);
            }

            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            int changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }

        [RequiresAccessToAnyPartition(Permissions.ModifyAccess)]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [HttpPut("/api/OutputHolidayTimeZones/{Id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputHolidayTimeSpans([FromRoute] int id, [FromBody] UpdateOutputHolidayTimeSpans request)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // The spans must be loaded so the old ones can be marked for deletion below.
            HolidayOutputGroupTimeZone? result = await db.HolidayOutputGroupTimeZones
                .Include(e => e.TimeSpans)
                .Where(e => e.Id == id)
                .FilterActorByPermission(session, Permissions.ModifyAccess)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (result is null)
                return ReturnNotFoundError(nameof(id), id);

            // ToList takes a snapshot so removing entities does not change the collection being
            // walked.
            foreach (HolidayOutputGroupTimeSpan existingTs in result.TimeSpans.ToList())
                db.HolidayOutputGroupTimeSpans.Remove(existingTs);

            // Replace-all semantics: an empty request list leaves the zone with no spans unless
            // validation refuses it.
            result.TimeSpans.Clear();

            foreach (OutputHolidayTimeSpanRequest tempTs in request.TimeSpans)
                result.TimeSpans.Add(new HolidayOutputGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

            // Validation sees the new spans; a failure returns before saving, so the old spans are
            // not deleted.
            if (!Validate(result))
            {
                ValidationResult[] validationResult = LastValidationResults!.ToArray();
                return await ReturnValidationError(request, validationResult);
            }

            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            int changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }

        [RequiresAccessToAnyPartition(Permissions.DeleteAccess)]
        [HttpDelete("/api/OutputHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteOutputHolidayTimeZone([FromRoute] int id)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            HolidayOutputGroupTimeZone? result = await db.HolidayOutputGroupTimeZones
                .Where(e => e.Id == id)
                .FilterActorByPermission(session, Permissions.DeleteAccess)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (result is null)
                return ReturnNotFoundError(nameof(id), id);

            // Looks for a live holiday whose IO groups use this zone as their output time zone;
            // groups of soft-deleted holidays do not block deletion.
            bool isTimeZoneInUse = await db.Holidays
                .SelectMany(holiday => holiday.HolidayIOGroups, (holiday, h1) => new { holiday, h1 })
                .Where(x => x.holiday.DeletedOn == null && x.h1.OutputTimeZoneId == (int?)result.Id)
                .Select(x => x.h1)
                .AnyAsync();

            if (isTimeZoneInUse)
                return await ReturnValidationError(id, new ValidationResult(Validation.HolidayTimeZoneInUse, new string[] { nameof(HolidayOutputGroupTimeZone.Id) }));

            // The row is kept but marked deleted, so the FilterSoftDeleted calls above exclude it
            // from then on.
            result.DoSoftDelete();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Called by the model binder with the proposed Name. A null or non-string value passes.
        /// The record itself is excluded, so renaming "Lobby" to "LOBBY" on the same record
        /// succeeds, while a live record with that name in the same partition makes it fail.
        /// </summary>
        async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HolidayOutputGroupTimeZone record, PropertyInfo property, object? value)
        {
            string? newName = value as string;
            if (newName is not null)
            {
                newName = newName.ToLower();

                bool conflicts = await db.HolidayOutputGroupTimeZones
                    .Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName)
                    .AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new string[] { nameof(HolidayOutputGroupTimeZone.Name) });
            }

            return ValidationResult.Success;
        }
    }
}
