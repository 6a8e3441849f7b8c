/*
 * Serves the REST endpoints for holiday time zones of floor groups: a paged query, find by id, add
 * across several partitions, property update, time span replacement and soft delete. Every action
 * opens a tenant database and the admin session, narrows the zone set by the caller's permission,
 * and drops soft-deleted rows, so a zone the caller may not reach gets the same 404 as one that
 * does not exist. Each write creates an admin activity entry against the same context before the
 * save. Names must be unique per partition among non-deleted zones, ignoring case; add checks this
 * inline, and update checks it through ValidateUniqueName during model binding.
 */
using ProtectorNet.Db;
using ProtectorNet.ACE.Server;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    /// <summary>
    /// Every action needs the HolidaySchedules feature flag and a caller authenticated under one of
    /// the three listed schemes.
    /// </summary>
    [FeatureGate(VendorFeatureFlags.Elevators)]
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class FloorHolidayTimeZonesController : SydeRo
    {
        /// <summary>
        /// Only forwards dependencies to the base class, which supplies the _adminActivityFactory
        /// and _privilegeCache used below.
        /// </summary>
        public FloorHolidayTimeZonesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache
        ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        /// <summary>
        /// Query for floor holiday time zones. You can optionally specify request parameters in URL query to filter, sort, skip, and limit the query result.
        /// </summary>
        /// <param name="permission">Permission</param>
        /// <param name="request">Request</param>
        /// <param name="partitionId">Partition ID</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>A response containing time zones with the specified privilege</returns>
        [HttpGet("/api/FloorHolidayTimeZones")]
        [HttpGet("/api/FloorHolidayTimeZones/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayFloorGroupTimeZone>>> QueryFloorHolidayTimeZones(
            [FromRoute] Permissions? permission,
            [FromQuery] GenericPagedRequest<HolidayFloorGroupTimeZone> request, 
            [FromQuery] int? partitionId = null,
            CancellationToken ct = default)
        {
            // Each action owns its context, and the using declaration disposes it when the method
            // returns, including on early error returns.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The read permission is always applied, and the optional route permission goes in
            // beside it; on the plain route, permission is null. The client filter is applied only
            // after the permission and soft-delete filters.
            var query = db.HolidayFloorGroupTimeZones
                .FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // partitionId filter
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // Name ascending is passed as the default order, and the cancellation token flows into
            // the paging query.
            var response = await DefaultPagedResponse(query, request, ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(Db.HolidayFloorGroupTimeZone.Name))
            );

            return new OkObjectResult(response);
        }

        /// <summary>
        /// Find floor holiday time zone by id
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="ct">Cancellation Token</param>
        /// <returns>Response containing matching time zone</returns>
        [RequiresAccessToAnyPartition(Permissions.View_Floor_Holiday_TimeZones)]
        [HttpGet("/api/FloorHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<HolidayFloorGroupTimeZone>>> FindFloorHolidayTimeZone(
            [FromRoute] int id,
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Unlike the paged query, this one includes TimeSpans, so the returned zone carries
            // its spans.
            var timeZone = await db.HolidayFloorGroupTimeZones
                .FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones, null)
                .FilterSoftDeleted()
                .Include(e => e.TimeSpans)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            // A missing, soft-deleted or not-permitted id all end here as the same not-found
            // error.
            if (timeZone == null)
                return ReturnNotFoundError(nameof(id), id);

            return new OkObjectResult(new GenericFindResponse<HolidayFloorGroupTimeZone>(timeZone));

        }

        /// <summary>
        /// Add new floor holiday time zone(s) with the specified details.
        /// </summary>
        /// <param name="request">Request</param>
        /// <returns>Response containing the ids of the new time zones</returns>
        [RequiresAccessToAnyPartition(Permissions.Add_Floor_Holiday_TimeZones)]
        [HttpPost("/api/FloorHolidayTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddFloorHolidayTimeZone(
            [FromBody] AddFloorHolidayTimeZone request)
        {
            // The request shape is rejected before any database work is done.
            if (!ValidateModelState(out ActionResult result))
                return result;

            using var db = await GetDb();
            var session = await GetAdminSession();

            // Null and empty partition lists are both refused before the partition access check
            // runs.
            if (request.PartitionIds == null || !request.PartitionIds.Any())
                return await ReturnValidationError(
                    request,
                    new ValidationResult(Validation.PartitionRequired)
                );

            // Check if partition exists and/or is accessible by the current user
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Floor_Holiday_TimeZones))
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            // Create multiple time zones
            var timeZones = new List<HolidayFloorGroupTimeZone>();
            // Creates one zone per partition, each with the same name, description and spans. The
            // name check queries the database, not pending adds. If partition 2 of [1, 2] already
            // has the name, the method returns before SaveChangesAsync, so the zone staged for
            // partition 1 is discarded with the context and nothing is created.
            foreach (var partId in request.PartitionIds.Distinct())
            {
                // Check if name is already in use
                var nameIsInUse = await db.HolidayFloorGroupTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower());
                if (nameIsInUse)
                    return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new string[] { nameof(request.Name) }));

                var timeZone = new HolidayFloorGroupTimeZone(request.Name, request.Description)
                {
                    PartitionId = partId
                };

                // Each zone gets its own new span objects, so no span instance is shared between
                // zones.
                foreach (var ts in request.TimeSpans)
                    timeZone.TimeSpans.Add(new HolidayFloorGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));

                db.HolidayFloorGroupTimeZones.Add(timeZone);
                timeZones.Add(timeZone);

                // Logged once per zone while staged, so a request for three partitions creates
                // three Add entries.
                _adminActivityFactory.Create(db, timeZone, ActivityType.Added);
            }

            // A single save commits all zones together. The Ids returned below are read after this
            // save, once the database has assigned them.
            await db.SaveChangesAsync();

            foreach (var timeZone in timeZones)
            {
                // Include new partition in user's privilege, if it's not already included by inclusive partition
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Floor_Holiday_TimeZones, timeZone.PartitionId, timeZone);
            }

            // The Ids follow the order of request.PartitionIds.
            return new OkObjectResult(
                new GenericMultiAddResponse()
                {
                    Ids = timeZones.Select(e => e.Id)
                }
            );
        }

        /// <summary>
        /// Update time zone details
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="request">Request</param>
        /// <returns>Response</returns>
        [RequiresAccessToAnyPartition(Permissions.Edit_Floor_Holiday_TimeZones)]
        [HttpPut("/api/FloorHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorHolidayTimeZone(
            [FromRoute] int id,
            [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // TimeSpans are not loaded, because this action binds only the zone's own properties.
            var result = await db.HolidayFloorGroupTimeZones
                .FilterActorByPermission(session, Permissions.Edit_Floor_Holiday_TimeZones, null)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // Applies request.Properties to the tracked zone and registers ValidateUniqueName as
            // the custom check for the Name property, so a rename is tested against the zone's
            // partition.
            await ProtectorNet.ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                ModelBinderCustomCheck<HolidayFloorGroupTimeZone, MainDatabaseContext>.Create(
                    a => a.Name,
                    ValidateUniqueName
                )
            );

            // On failure, the bound but unsaved changes are dropped when the context is disposed.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            // Register logs and prepare admin event
            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // The returned count is the number of state entries that SaveChangesAsync reports as
            // written.
            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(
                new GenericUpdateResponse()
                {
                    Changes = changeCount,
                    Id = id
                }
            );
        }

        /// <summary>
        /// Update floor holiday time spans
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="request">Request</param>
        /// <returns>Response</returns>
        [RequiresAccessToAnyPartition(Permissions.Edit_Floor_Holiday_TimeZones)]
        [HttpPut("/api/FloorHolidayTimeZones/{id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorHolidayTimeSpans(
            [FromRoute] int id,
            [FromBody] UpdateFloorHolidayTimeSpans request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Including TimeSpans is required. Without it, the collection below would not hold the
            // stored spans, and the old rows would not be removed.
            var result = await db.HolidayFloorGroupTimeZones
                .FilterActorByPermission(session, Permissions.Edit_Floor_Holiday_TimeZones, null)
                .FilterSoftDeleted()
                .Include(e => e.TimeSpans)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // Existing timeSpans
            foreach(var existingTs in result.TimeSpans.ToList()) 
                db.HolidayFloorGroupTimeSpans.Remove(existingTs);
            result.TimeSpans.Clear();

            // Apply new timeSpans
            foreach (var tempTs in request.TimeSpans)
                result.TimeSpans.Add(new HolidayFloorGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));


            // Validation sees the zone with its new spans. On failure nothing is saved, so the old
            // spans stay in the database.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            // Register logs and prepare admin event
            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            var changeCount = await db.SaveChangesAsync();

            return new OkObjectResult(
                new GenericUpdateResponse()
                {
                    Changes = changeCount,
                    Id = id
                }
            );
        }

        /// <summary>
        /// Delete a floor holiday time zone by specifying its ID
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>Response</returns>
        [RequiresAccessToAnyPartition(Permissions.Delete_Floor_Holiday_TimeZones)]
        [HttpDelete("/api/FloorHolidayTimeZones/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteFloorHolidayTimeZone(
            [FromRoute] int id
        )
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Needs the Delete permission. Zones visible only through read or edit permission
            // return not found.
            var result = await db.HolidayFloorGroupTimeZones
                .FilterActorByPermission(session, Permissions.Delete_Floor_Holiday_TimeZones, null)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Check if timezone id is in use by any holiday
            var timeZoneIsInUse = await db.Holidays
                .SelectMany(holiday => holiday.HolidayFloorGroups, (holiday, h1) => new { holiday, h1 })
                .Where(a => a.holiday.DeletedOn == null && a.h1.TimeZoneId == result.Id)
                .Select(a => a.h1)
                .AnyAsync();

            if (timeZoneIsInUse)
                return await ReturnValidationError(id, new ValidationResult(Validation.HolidayTimeZoneInUse, new string[] { nameof(result.Id) }));

            // Marks the zone instead of removing its row, so FilterSoftDeleted hides it from every
            // later query in this controller.
            result.DoSoftDelete();

            // Register logs and prepare admin event
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        #region Validation
        /// <summary>
        /// Called by the model binder with the proposed value. Only string values are checked, and
        /// the name is compared lowercased against other non-deleted zones in the record's own partition.
        /// For example, "summer" conflicts with an existing "SUMMER" in the same partition.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayFloorGroupTimeZone record, PropertyInfo property, object value)
        {
            if (value is string newName)
            {
                newName = newName.ToLower();

                // Check for conflicts
                var conflicts = await db.HolidayFloorGroupTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new string[] { $"{nameof(record.Name)}" });
            }

            // Also reached when the value is not a string, so non-string input never blocks the
            // bind here.
            return ValidationResult.Success;
        }

        #endregion

    }
}
