/*
 * Serves the REST endpoints for output time zones. Each action opens a tenant database context
 * through GetDb, loads the admin session and narrows queries with FilterSoftDeleted and
 * FilterActorByPermission before it reads or changes anything. Writes follow one order: validate,
 * record admin activity on the same context, then a single SaveChangesAsync. Nothing reaches the
 * database until that call, so returning early discards every tracked change. Creation loops over
 * the requested partitions, time spans are replaced as a whole set, name edits go through
 * ValidateUniqueName, and deletion is soft and refused while relay configuration items still
 * reference the zone.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.OutputTimeZonesService
{
    /// <summary>
    /// A caller can authenticate with any one of the three listed schemes.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class OutputTimeZonesController : SydeRo
    {
        public OutputTimeZonesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

        [RequiresAccessToAnyPartition(Permissions.Add_Output_TimeZones)]
        [HttpPost("/api/OutputTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddOutputTimeZone(
                [FromBody] AddOutputTimeZone request)
        {
            // This check runs before a database context is opened, so a malformed body never
            // reaches the database.
            if (!ValidateModelState(out var actionResult))
                return actionResult;

            using var db = await GetDb();
            var session = await GetAdminSession();

            // A null or empty partition list is rejected before any permission check runs.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.PartitionRequired));

            // Every requested partition must pass the CreateOutputTimeZone check. A single failure
            // reports the whole PartitionIds list as not found.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Output_TimeZones))
            {
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);
            }

            List<OutputTimeZone> addedTZs = new List<OutputTimeZone>();

            // One zone is created per partition, each with its own copy of the time spans. Names
            // are compared in lower case within that partition among rows with no DeletedOn. For
            // example, partitions [1, 2] with "Night", where partition 2 already holds "night",
            // return NameInUse and save nothing, because the zone tracked for partition 1 is
            // dropped with the context.
            foreach (int partId in request.PartitionIds.Distinct())
            {
                if (await db.OutputTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));

                OutputTimeZone addedTimeZone = new OutputTimeZone(request.Name, request.Description);
                addedTimeZone.PartitionId = partId;
                foreach (var ts in request.TimeSpans)
                {
                    addedTimeZone.TimeSpans.Add(new OutputTimeSpan(ts.DayOfWeek, ts.StartTime, ts.StopTime, ts.Mode));
                }
                db.OutputTimeZones.Add(addedTimeZone);
                addedTZs.Add(addedTimeZone);

                // The activity is recorded once per created zone on the same context, so it is
                // saved together with the zones.
                _adminActivityFactory.Create(db, addedTimeZone, ActivityType.Added);
            }

            // One save commits every partition's zone together. Generated Ids exist only after
            // this call, so the access grants below and the Ids in the response must come after
            // it.
            await db.SaveChangesAsync();

            //Make sure current user has access to the added timezone
            foreach (var addedTZ in addedTZs)
            {
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Output_TimeZones, addedTZ.PartitionId, addedTZ);
            }

            // Ids follow the order of request.PartitionIds. The body is a GenericMultiAddResponse
            // rather than the declared GenericAddResponse.
            return Ok(new GenericMultiAddResponse()
            {
                Ids = addedTZs.Select(e => e.Id)
            });
        }

        /// <summary>
        /// Only the ByPrivilege route supplies permission. On the plain route it stays null, and
        /// only ViewOutputTimeZone is passed as the required permission.
        /// </summary>
        [HttpGet("/api/OutputTimeZones")]
        [HttpGet("/api/OutputTimeZones/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<OutputTimeZone>>> QueryOutputTimeZones(
                [FromRoute] Permissions? permission,
                [FromQuery] GenericPagedRequest<OutputTimeZone> request,
                [FromQuery] int? partitionId = null,
                CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var query = db.OutputTimeZones
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_Output_TimeZones, permission)
                .OptionalFilter(request.Filter);

            // The partition filter is applied after the permission filter, so it can only narrow
            // the permitted set.
            if (partitionId is not null)
                query = query.Where(e => e.PartitionId == partitionId);

            // Name ascending is supplied as the default ordering for the paged result. Time spans
            // are not included in this query, unlike FindOutputTimeZone.
            var response = await DefaultPagedResponse(query, request, ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(OutputTimeZone.Name))
            );

            return Ok(response);
        }

        [RequiresAccessToAnyPartition(Permissions.View_Output_TimeZones)]
        [HttpGet("/api/OutputTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<OutputTimeZone>>> FindOutputTimeZone(
                [FromRoute] int id,
                CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // TimeSpans is included so that the single-item response carries the zone's schedule.
            var timeZone = await db.OutputTimeZones.Include(e => e.TimeSpans)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_Output_TimeZones)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            // A missing id, a soft-deleted zone and a zone the session may not view all produce
            // the same not-found response.
            if (timeZone is null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<OutputTimeZone>(timeZone));
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Output_TimeZones)]
        [HttpPut("/api/OutputTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputTimeZone(
                [FromRoute] int id,
                [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var result = await db.OutputTimeZones
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Output_TimeZones)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result is null)
                return ReturnNotFoundError(nameof(id), id);

            // The request's property values are bound onto the tracked entity. Name values are
            // also checked by ValidateUniqueName against the zone's own partition.
            await ProtectorNet.ModelBinder.ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<OutputTimeZone, MainDatabaseContext>.Create(
                a => a.Name, ValidateUniqueName
            ));

            // Validation runs on the entity after binding. A failure returns before saving, so the
            // bound values are discarded with the context.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // The count returned by SaveChangesAsync is passed back to the caller as Changes.
            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse
            {
                Changes = changeCount,
                Id = id
            });
        }


        [RequiresAccessToAnyPartition(Permissions.Edit_Output_TimeZones)]
        [HttpPut("/api/OutputTimeZones/{id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputTimeSpans(
                [FromRoute] int id,
                [FromBody] UpdateOutputTimeSpans request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // TimeSpans must be loaded here, or the removal loop below would find no existing
            // spans to delete.
            var result = await db.OutputTimeZones.Include(e => e.TimeSpans)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Output_TimeZones)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result is null)
                return ReturnNotFoundError(nameof(id), id);

            // ToList takes a copy so the navigation collection is not changed while it is being
            // iterated. Each old span is marked for deletion before the collection is cleared, so
            // the result replaces the schedule rather than merging with it. An empty request list
            // leaves the zone with no spans.
            foreach (var existingTs in result.TimeSpans.ToList())
                db.OutputTimeSpans.Remove(existingTs);

            result.TimeSpans.Clear();

            foreach (var tempTs in request.TimeSpans)
                result.TimeSpans.Add(new OutputTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

            // A failed validation returns before saving, so the removed spans and the new spans
            // are never written.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse
            {
                Changes = changeCount,
                Id = id
            });
        }

        [RequiresAccessToAnyPartition(Permissions.Delete_Output_TimeZones)]
        [HttpDelete("/api/OutputTimeZones/{id}")]
        [HttpDelete("/api/OutputTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteOutputTimeZone([FromRoute] int id)
        {
            OutputTimeZone result;
            // The context is scoped to this block, so it is disposed before the response is built.
            using (var db = await GetDb())
            {
                var session = await GetAdminSession();
                result = await db.OutputTimeZones
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Delete_Output_TimeZones)
                    .Where(e => e.Id == id)
                    .FirstOrDefaultAsync();

                if (result is null)
                    return ReturnNotFoundError(nameof(id), id);

                // A zone counts as in use when a relay configuration item for the session's
                // customer references it and that item's parent panel has no DeletedOn. Items on
                // deleted panels do not block deletion.
                if (await db.IORelayConfigurationItems.BindCustomer(session.CustomerId).AnyAsync(a => a.TimeZoneId == result.Id && a.ParentPanel.DeletedOn == null))
                    return await ReturnValidationError(id, new ValidationResult(Validation.TimeZoneInUse, new[] { nameof(result.Id) }));

                // Only a soft-delete marker is set, so the row stays in place, and later lookups
                // here filter it out through FilterSoftDeleted.
                result.DoSoftDelete();

                _adminActivityFactory.Create(db, result, ActivityType.Deleted);

                await db.SaveChangesAsync();
            }
            return Ok(new GenericDeleteResponse(id));
        }


        /// <summary>
        /// The model binder calls this method for Name changes. Non-string or null values pass
        /// without a query.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, OutputTimeZone record, PropertyInfo property, object value)
        {
            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The conflict check is limited to the record's own partition and to rows with no
                // DeletedOn, using the same lower-case comparison as AddOutputTimeZone.
                bool conflicts = await db.OutputTimeZones.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(OutputTimeZone.Name) });
            }
            return ValidationResult.Success;
        }
    }
}
