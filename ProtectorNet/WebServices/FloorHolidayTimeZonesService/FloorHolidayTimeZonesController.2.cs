/*
 * Serves REST endpoints that list, fetch, create, edit, replace the time spans of, and soft-delete
 * holiday floor-group time zones. Each action opens a tenant database context, loads the admin
 * session, and narrows the entity set by the caller's permission and by excluding soft-deleted
 * rows before acting on it. Writes create an admin activity entry on the same context before
 * SaveChangesAsync, so it is persisted in that same save. Names must be unique per partition,
 * case-insensitively, among non-deleted rows. Adding enforces this with its own query; updating
 * enforces it through ValidateUniqueName, which is hooked into the model binder.
 */
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;

using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Linq.Expressions;
using ProtectorNet.ModelBinder.Checks.Linq;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService;

/// <summary>
/// Every action needs cookie or API-key authentication and is available only when the
/// GenericService feature flag is on.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[FeatureGate(VendorFeatureFlags.GenericService)]
public class FloorHolidayTimeZonesController
    : SydeRo
{
    public FloorHolidayTimeZonesController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator           dbLocator,
        ILinkingManager                  linkingManager,
        IAdminActivityFactory            adminActivityFactory,
        IPrivilegeCache                  privilegeCache)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

    /// <summary>
    /// Both routes reach this action; on the plain route the permission route value is null, and it
    /// is passed on to the permission filter alongside the fixed view permission.
    /// </summary>
    [HttpGet("/api/FloorHolidayTimeZones")]
    [HttpGet("/api/FloorHolidayTimeZones/ByPrivilege/{Permission}")]
    public async Task<ActionResult<GenericPagedResponse<HolidayFloorGroupTimeZone>>> QueryFloorHolidayTimeZones(
        [FromRoute]  Permissions?                         permission,
        [FromQuery]  GenericPagedRequest<HolidayFloorGroupTimeZone>     request,
        [FromQuery]  int?                                 partitionId = null,
                     CancellationToken                    ct          = default)
    {
        await using var       db      = await GetDb();
        HCCustomSession session = await GetAdminSession();

        IQueryable<HolidayFloorGroupTimeZone> query = 
            db.HolidayFloorGroupTimeZones.FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

        // The partition filter is applied after the optional client filter, so both must match; a
        // null partitionId leaves all permitted partitions in the result.
        if (partitionId != null)
            query = query.Where(e => e.PartitionId == partitionId!.Value);

        // Ascending Name is supplied as the default ordering for the paged result.
        GenericPagedResponse<HolidayFloorGroupTimeZone> page =
            await DefaultPagedResponse<HolidayFloorGroupTimeZone>(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(HolidayFloorGroupTimeZone.Name)));

        return new OkObjectResult(page);
    }

    [RequiresAccessToAnyPartition(Permissions.View_Floor_Holiday_TimeZones)]
    [HttpGet("/api/FloorHolidayTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<HolidayFloorGroupTimeZone>>> FindFloorHolidayTimeZone(
        [FromRoute] int               id,
                    CancellationToken ct = default)
    {
        await using var       db      = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // TimeSpans are included so the returned record carries its spans. Because the permission
        // and soft-delete filters run before the id match, a deleted or unpermitted id yields the
        // same 404 as one that does not exist.
        HolidayFloorGroupTimeZone? timeZone = await db.HolidayFloorGroupTimeZones
            .Include(e => e.TimeSpans)
            .FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync((HolidayFloorGroupTimeZone e) => e.Id == id, ct);

        if (timeZone == null)
            return ReturnNotFoundError(nameof(id), id);

        return new OkObjectResult(new GenericFindResponse<HolidayFloorGroupTimeZone>(timeZone));
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Floor_Holiday_TimeZones)]
    [HttpPost("/api/FloorHolidayTimeZones")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericAddResponse>> AddFloorHolidayTimeZone([FromBody] AddFloorHolidayTimeZone request)
    {
        // Model-state errors are returned before any database context is opened.
        if (!ValidateModelState(out ActionResult? modelError))
            return modelError!;

        await using var              db      = await GetDb();
        HCCustomSession session = await GetAdminSession();

        //we need to know what partition the user is trying to assign this record to
        if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
            return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

        // A partition selection that fails the add-permission check is reported as not found,
        // echoing the requested ids.
        if (await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Floor_Holiday_TimeZones) == false)
        {
            return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);
        }

        List<HolidayFloorGroupTimeZone> floorHolidayTimeZones = new List<HolidayFloorGroupTimeZone>();

        // Distinct collapses repeated ids, so a request for partitions [3, 3, 5] creates two
        // records, one in partition 3 and one in partition 5.
        foreach(int partId in request.PartitionIds.Distinct())
        {
            // Only rows already in the database are checked, lowercasing both sides; records
            // created earlier in this loop sit in other partitions, so they cannot clash with this
            // one.
            bool doesNameExist =
                await db.HolidayFloorGroupTimeZones
                            .AnyAsync(a => a.PartitionId == partId
                                    && a.DeletedOn == null
                                    && a.Name.ToLower() == request.Name.ToLower());

            // Returning here discards any records already added to the context, because
            // SaveChangesAsync has not yet run.
            if (doesNameExist == true)
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));

            var tz = new HolidayFloorGroupTimeZone(request.Name, request.Description)
            {
                PartitionId = partId,
            };

            // Each partition's record gets its own new span objects, built from the same request
            // spans.
            foreach (FloorHolidayTimeSpanRequest ts in request.TimeSpans)
            {
                tz.TimeSpans.Add(new HolidayFloorGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));
            }

            db.HolidayFloorGroupTimeZones.Add(tz);

            floorHolidayTimeZones.Add(tz);

            _adminActivityFactory.Create(db, tz, ActivityType.Added);
        }


        // A single save writes every new record together with its activity entries and fills in
        // their generated Ids.
        await db.SaveChangesAsync();

        foreach (var timezone in floorHolidayTimeZones)
        {
            // This runs after the save, so each record passed here already carries its generated
            // Id.
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Floor_Holiday_TimeZones, timezone.PartitionId, timezone);
        }

        // The response lists the new Ids in the order the records were created, one per distinct
        // partition.
        return new OkObjectResult(new GenericMultiAddResponse { Ids = floorHolidayTimeZones.Select(e => e.Id) });
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_Floor_Holiday_TimeZones)]
    [HttpPut("/api/FloorHolidayTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorHolidayTimeZone(
        [FromRoute] int                  id,
        [FromBody]  GenericUpdateRequest request)
    {
        await using var       db      = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // TimeSpans are not loaded here; this action edits only the record's own properties, and
        // spans are replaced through the TimeSpans route.
        HolidayFloorGroupTimeZone? result = await db.HolidayFloorGroupTimeZones
                                                    .FilterActorByPermission(session, Permissions.Edit_Floor_Holiday_TimeZones)
                                                    .FilterSoftDeleted()
                                                    .FirstOrDefaultAsync(e => e.Id == id);

        if (result == null)
            return ReturnNotFoundError(nameof(id), id);

        // The binder copies the requested property values onto the tracked entity; when Name is
        // among them, ValidateUniqueName runs as a custom check against the same context.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<HolidayFloorGroupTimeZone, MainDatabaseContext>.Create(model => model.Name, ValidateUniqueName));

        // On failure nothing is saved, so the bound changes are dropped when the context is
        // disposed.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults!.ToArray());

        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        // changeCount is the number of state entries SaveChangesAsync reports as written.
        int changeCount = await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse()
        {
            Changes = changeCount,
            Id      = id
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_Floor_Holiday_TimeZones)]
    [HttpPut("/api/FloorHolidayTimeZones/{Id}/TimeSpans")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorHolidayTimeSpans(
      [FromRoute] int               id,
    [FromBody] UpdateFloorHolidayTimeSpans request)
    {
        await using var       db      = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // The existing spans must be loaded so they can be marked for deletion below.
        HolidayFloorGroupTimeZone? result = await db.HolidayFloorGroupTimeZones
                                                    .Include(e => e.TimeSpans)
                                                    .FilterActorByPermission(session, Permissions.Edit_Floor_Holiday_TimeZones)
                                                    .FilterSoftDeleted()
                                                    .FirstOrDefaultAsync(e => e.Id == id);

        if (result == null)
            return ReturnNotFoundError(nameof(id), id);

        // A copy is iterated because removing entities while enumerating the live navigation
        // collection could change it mid-loop.
        foreach (var existingTs in (result.TimeSpans).ToList())
            db.HolidayFloorGroupTimeSpans.Remove(existingTs);
        result.TimeSpans.Clear();

        // The request's spans fully replace the old set; an empty list leaves the time zone with
        // no spans.
        foreach (FloorHolidayTimeSpanRequest tempTs in request.TimeSpans)
            result.TimeSpans.Add(new HolidayFloorGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

        // Validation runs after the replacement so it checks the new span set; on failure the
        // removals and additions are discarded unsaved.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults!.ToArray());

        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        int changeCount = await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse()
        {
            Changes = changeCount,
            Id      = id
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Delete_Floor_Holiday_TimeZones)]
    [HttpDelete("/api/FloorHolidayTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteFloorHolidayTimeZone(
        [FromRoute] int id)
    {
        await using var       db      = await GetDb();
        HCCustomSession session = await GetAdminSession();

        HolidayFloorGroupTimeZone? result = await db.HolidayFloorGroupTimeZones
                                                    .FilterActorByPermission(session, Permissions.Delete_Floor_Holiday_TimeZones)
                                                    .FilterSoftDeleted()
                                                    .FirstOrDefaultAsync(e => e.Id == id);

        if (result == null)
            return ReturnNotFoundError(nameof(id), id);

        // The time zone counts as in use when any floor group of a non-deleted holiday refers to
        // it; floor groups under soft-deleted holidays do not block deletion.
        bool isInUse = await (from holiday in db.Holidays
                              from h1 in holiday.HolidayFloorGroups
                              where holiday.DeletedOn == null
                                    && h1.TimeZoneId == result.Id
                              select h1).AnyAsync();
        
        if (isInUse)
            return await ReturnValidationError(id, new ValidationResult(Validation.HolidayTimeZoneInUse, new[] { nameof(HolidayFloorGroupTimeZone.Id) }));


        // The row is only marked deleted, not removed, so it drops out of every query that applies
        // the soft-delete filter.
        result.DoSoftDelete();

        _adminActivityFactory.Create(db, result, ActivityType.Deleted);

        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse(id));
    }

    /// <summary>
    /// Rejects a new name already used by another non-deleted record in the same partition,
    /// ignoring case. Excluding the record's own Id lets a record change only the case of its name.
    /// Example: renaming Id 7 in partition 2 to "Main" conflicts if Id 9 in partition 2 is named
    /// "MAIN", but passes if Id 9 is soft-deleted or sits in partition 3.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HolidayFloorGroupTimeZone record, PropertyInfo property, object? value)
    {
        if (value is string newName)
        {
            newName = newName.ToLower();

            bool conflicts = await db.HolidayFloorGroupTimeZones.AnyAsync(a => a.PartitionId == record.PartitionId
                                                    && a.Id != record.Id
                                                    && a.DeletedOn == null
                                                    && a.Name.ToLower() == newName);
            if (conflicts == true)
                return new ValidationResult(Validation.NameInUse, new[] { nameof(HolidayFloorGroupTimeZone.Name) });
        }

       // A value that is not a string, including null, skips the check and is reported as valid.
       return ValidationResult.Success;
    }
}
