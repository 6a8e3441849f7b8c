/*
 * Serves the holiday door group time zones of the tenant database over HTTP: listing, fetching,
 * adding, editing, replacing time spans and deleting. Each action first gets the tenant context
 * and admin session, then narrows the table by the session's permission and by soft deletion, so
 * only rows that pass both can be read or changed. An add creates one record per requested
 * partition, and a name must be unique, ignoring case, among live rows of the same partition.
 * Every write records an admin activity entry before the single SaveChangesAsync call, so both are
 * saved together.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.AuthSchemes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers;
using LinqKit;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.Abstract;
using System.Linq.Expressions;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;

namespace ProtectorNet.WebServices.DoorHolidayTimeZonesService
{
    /// <summary>
    /// Callers must authenticate through either the cookie scheme or the API key scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class DoorHolidayTimeZonesController: SydeRo
    {
    
        public DoorHolidayTimeZonesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache
        )
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        { }

        /// <summary>
        /// On the plain route the permission argument is null, so only the fixed view permission is
        /// passed to FilterActorByPermission together with it.
        /// </summary>
        [HttpGet("/api/DoorHolidayTimeZones")]
        [HttpGet("/api/DoorHolidayTimeZones/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<HolidayDoorGroupTimeZone>>> QueryDoorHolidayTimeZones(
            [FromRoute] Permissions? permission,
            [FromQuery] GenericPagedRequest<HolidayDoorGroupTimeZone> request,
            [FromQuery] int? partitionId=null,
            CancellationToken ct=default
            )
        {
            var db=await GetDb();
            var session=await GetAdminSession();

            // The query is only composed here and does not run until DefaultPagedResponse executes
            // it.
            var query = db
                .HolidayDoorGroupTimeZones
                .FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // The partition filter is applied after the request's own filter, so both narrow the
            // result.
            if (partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // Name ascending is passed as the order definition, along with the paging request and
            // the cancellation token.
            var response = await DefaultPagedResponse(
                query, request, ct, 
                new OrderByDefinition(OrderByDirection.Ascending,nameof(HolidayDoorGroupTimeZone.Name))
            );

            return Ok(response);            
        }

        [RequiresAccessToAnyPartition(Permissions.View_Door_Holiday_TimeZones)]
        [HttpGet("/api/DoorHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ProtectorNet.WebAPI.Common.DTOs.BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<HolidayDoorGroupTimeZone>>> FindDoorHolidayTimeZone(
            [FromRoute] int id,
            CancellationToken ct=default
        )
        {            
            var db=await GetDb();
            var session=await GetAdminSession();

            // TimeSpans is included so that the returned record carries its spans, which the list
            // query does not load.
            var doorHolidayTimezone = await db
                .HolidayDoorGroupTimeZones.Include(e => e.TimeSpans)
                .Where(a => a.Id == id)
                .FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(ct);

            // A missing id and a record removed by the permission or soft-delete filters give the
            // same 404 response.
            if (doorHolidayTimezone == null)
                return ReturnNotFoundError(nameof(id), id);
        
            return Ok(new GenericFindResponse<HolidayDoorGroupTimeZone>(doorHolidayTimezone));
        }

        [RequiresAccessToAnyPartition(Permissions.Add_Door_Holiday_TimeZones)]
        [HttpPost("/api/DoorHolidayTimeZones")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddDoorHolidayTimeZone(
            [FromBody] AddDoorHolidayTimeZone request
        )
        { 
            // Model state is checked before any database work, so a malformed body fails without a
            // context or session being fetched.
            if (!ValidateModelState(out var stateValidation))
                return stateValidation;

            var db=await GetDb();
            var session=await GetAdminSession();

            // A null or empty partition list is a validation error rather than a request that adds
            // nothing.
            if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });
            
            // A partition selection that fails the check is reported as not found on PartitionIds,
            // not as a validation error.
            if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Door_Holiday_TimeZones))
                return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

            var records = new List<HolidayDoorGroupTimeZone>();
            
            // Each partition gets its own record, so PartitionIds [1, 2] with name "Main" stages
            // two records and the response lists two Ids.
            foreach (var partId in request.PartitionIds)
            {
                // Both sides are lowered, so "Main" conflicts with a live "MAIN" in the same
                // partition, while rows with DeletedOn set never conflict.
                if (await db.HolidayDoorGroupTimeZones.AnyAsync(a => a.PartitionId == partId
                        && a.DeletedOn == null
                        && a.Name.ToLower() == request.Name.ToLower()))
                    return await ReturnValidationError(request, new[] { new ValidationResult(
                        Validation.NameInUse, 
                        new[] { nameof(HolidayDoorGroupTimeZone.Name) }
                    )});
                
                var newGroupTimeZone = new HolidayDoorGroupTimeZone(request.Name, request.Description)
                {
                    PartitionId = partId
                };

                // Each record receives new span entities built from the request instead of sharing
                // instances between partitions.
                foreach (var ts in request.TimeSpans)
                    newGroupTimeZone.TimeSpans.Add(new HolidayDoorGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));

                db.HolidayDoorGroupTimeZones.Add(
                    newGroupTimeZone
                );
                records.Add(newGroupTimeZone);
                _adminActivityFactory.Create<HolidayDoorGroupTimeZone>(db, newGroupTimeZone, ActivityType.Added);
            }

            // The whole batch is saved once, after the loop, and only then do the partition step
            // and the Id projection run on the saved records.
            await db.SaveChangesAsync();

            foreach (var record in records)
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Door_Holiday_TimeZones, record.PartitionId, record);
            
            var theResult = new GenericMultiAddResponse() { Ids = records.Select(e => e.Id) };
            return Ok(theResult);
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Door_Holiday_TimeZones)]
        [HttpPut("/api/DoorHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayTimeZone(
            [FromRoute] int id,
            [FromBody] GenericUpdateRequest request
        )        
        {
            var db=await GetDb();
            var session=await GetAdminSession();

            // TimeSpans is not loaded here, because this action changes the record's properties
            // through the binder, not its spans.
            var result = await db.HolidayDoorGroupTimeZones
                .FilterActorByPermission(session,Permissions.Edit_Door_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // The binder applies the requested property values to the tracked record and runs
            // ValidateUniqueName whenever Name is among them.
            await result.Bind(request.Properties, db,

                ModelBinderCustomCheck<HolidayDoorGroupTimeZone, MainDatabaseContext>.Create(
                        e => e.Name, ValidateUniqueName
                )
            );

            // On failure the method returns before SaveChangesAsync, so the bound values are not
            // saved.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create<HolidayDoorGroupTimeZone>(db, result, ActivityType.Updated);
            // The count is the number of entity entries written, which includes any entries the
            // activity factory added to the context.
            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse() { Changes=changeCount, Id=id });
        }

        [RequiresAccessToAnyPartition(Permissions.Edit_Door_Holiday_TimeZones)]
        [HttpPut("/api/DoorHolidayTimeZones/{Id}/TimeSpans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayTimeSpans(
            [FromRoute] int id,
            [FromBody] UpdateDoorHolidayTimeSpans request
        )
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // TimeSpans must be included so that the existing spans are tracked and can be removed
            // below.
            var result = await db.HolidayDoorGroupTimeZones.Include(e => e.TimeSpans)
                .FilterActorByPermission(session, Permissions.Edit_Door_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // ToList copies the collection, so removing entries does not alter the sequence being
            // enumerated.
            foreach (var existingTs in result.TimeSpans.ToList())
                db.HolidayDoorGroupTimeSpans.Remove(existingTs);

            // Every old span is removed before the new ones are added, so an empty TimeSpans list
            // in the request leaves the record with no spans.
            result.TimeSpans.Clear();

            foreach (var tempTs in request.TimeSpans)
                result.TimeSpans.Add(new HolidayDoorGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

            // Validation runs on the record after its spans are replaced, and a failure returns
            // without saving the removals or additions.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            _adminActivityFactory.Create<HolidayDoorGroupTimeZone>(db, result, ActivityType.Updated);
            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });

        }

        [RequiresAccessToAnyPartition(Permissions.Delete_Door_Holiday_TimeZones)]
        [HttpDelete("/api/DoorHolidayTimeZones/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]

        public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorHolidayTimeZone(
            [FromRoute] int id
        )
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var result = await db.HolidayDoorGroupTimeZones
                .FilterActorByPermission(session, Permissions.Delete_Door_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // The time zone is in use when any door group entry under a holiday with no DeletedOn
            // refers to it, so deleted holidays never block the delete.
            var inUse = await (
                from holiday in db.Holidays
                from h1 in holiday.HolidayDoorGroups
                where holiday.DeletedOn == null && h1.TimeZoneId == result.Id
                select h1
            ).AnyAsync();
            
            if (inUse)
                return await ReturnValidationError(id, new[] { new ValidationResult(
                    Validation.HolidayTimeZoneInUse, 
                    new[] { "Id" }
                )});

            // Remove is not called, so EF Core issues no delete for the row, and the change and
            // the activity entry are saved together below.
            result.DoSoftDelete();
            
            _adminActivityFactory.Create<HolidayDoorGroupTimeZone>(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return Ok(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// The binder calls this for Name. Null and non-string values pass, and other values are
        /// compared without regard to case against live rows of the record's current partition.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayDoorGroupTimeZone record, PropertyInfo property, object? value)
        {
            string? newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();

                // The record's own Id is excluded, so renaming record 7 from "Lobby" to "lobby"
                // passes, while a live record 9 named "LOBBY" in the same partition causes
                // NameInUse.
                var conflicts=await db.HolidayDoorGroupTimeZones.Where(a => a.PartitionId == record.PartitionId
                   && a.Id != record.Id
                   && a.DeletedOn == null
                   && a.Name.ToLower() == newName).AnyAsync();

                if (conflicts)
                    return new ValidationResult(
                        Validation.NameInUse, 
                        new[] { nameof(HolidayDoorGroupTimeZone.Name) }
                    );
            }
            return ValidationResult.Success;
        }        
    }
}
