/*
 * Serves the REST endpoints for door holiday time zones: paged listing, single lookup with time
 * spans, creation in one or more partitions, property edits, wholesale replacement of time spans
 * and soft deletion. Every action opens a tenant database context, loads the administrator
 * session, and restricts queries through FilterActorByPermission and FilterSoftDeleted before
 * doing anything else. Every write records an admin activity on the same context before
 * SaveChangesAsync. Names must be unique, ignoring case, among live time zones of one partition;
 * AddDoorHolidayTimeZone checks this directly and UpdateDoorHolidayTimeZone through
 * ValidateUniqueName.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebServices.DoorHolidayTimeZonesService;

/// <summary>
/// A request authenticated by any one of the three listed schemes reaches these actions;
/// partition-level permission checks follow per action.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class DoorHolidayTimeZonesController : SydeRo
{
    /* passes all dependencies to the service base */
    public DoorHolidayTimeZonesController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache)
    : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    }

    /// <summary>
    /// Both routes share this action; on the plain route permission is null, so only
    /// View_Time_Zones is passed to FilterActorByPermission.
    /// </summary>
    [HttpGet("/api/DoorHolidayTimeZones")]
    [HttpGet("/api/DoorHolidayTimeZones/ByPrivilege/{permission}")]
    public async Task<ActionResult<GenericPagedResponse<HolidayDoorGroupTimeZone>>> QueryDoorHolidayTimeZones([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<HolidayDoorGroupTimeZone> request, [FromQuery] int? partitionId = null, CancellationToken ct = default(CancellationToken))
    {
        using var db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        // Time spans are not included here, so listed items carry no span data, unlike
        // FindDoorHolidayTimeZone.
        IQueryable<HolidayDoorGroupTimeZone> query = db.HolidayDoorGroupTimeZones
            .FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones, permission)
            .FilterSoftDeleted()
            .OptionalFilter(request.Filter);

        // An optional partition filter narrows the query further, for example partitionId=3 keeps
        // only time zones whose PartitionId is 3.
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);

        // Name ascending is passed to DefaultPagedResponse as the default ordering, alongside the
        // paging and filter settings in request.
        GenericPagedResponse<HolidayDoorGroupTimeZone> response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));

        return new OkObjectResult(response);
    }

    [RequiresAccessToAnyPartition(Permissions.View_Door_Holiday_TimeZones)]
    [HttpGet("/api/DoorHolidayTimeZones/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericFindResponse<HolidayDoorGroupTimeZone>>> FindDoorHolidayTimeZone([FromRoute] int id, CancellationToken ct = default(CancellationToken))
    {
        using var db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        // The Where, permission and soft-delete filters combine, so a zone the caller may not
        // view, or a deleted one, yields the same 404 as a missing id.
        HolidayDoorGroupTimeZone? doorHolidayTimezone = await db.HolidayDoorGroupTimeZones.Include(e => e.TimeSpans)
            .Where(a => a.Id == id)
            .FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(ct);

        if (doorHolidayTimezone == null)
            return ReturnNotFoundError("id", id);

        return new OkObjectResult(new GenericFindResponse<HolidayDoorGroupTimeZone>(doorHolidayTimezone));
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Door_Holiday_TimeZones)]
    [HttpPost("/api/DoorHolidayTimeZones")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GenericAddResponse>> AddDoorHolidayTimeZone([FromBody] AddDoorHolidayTimeZone request)
    {
        // Model validation runs before a database context is opened, so malformed bodies are
        // rejected without a database call.
        if (!ValidateModelState(out ActionResult? badResult))
            return badResult!;

        using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // At least one partition is required; a null or empty list is a validation error rather
        // than a 404.
        if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
            return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

        // If any chosen partition fails the Add_Time_Zones check, the whole request ends as not
        // found for PartitionIds.
        if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Door_Holiday_TimeZones))
            return ReturnNotFoundError("PartitionIds", request.PartitionIds);

        List<HolidayDoorGroupTimeZone> doorHolidayTimezones = new List<HolidayDoorGroupTimeZone>();

        // One separate time zone, with its own copy of the spans, is built per partition, so three
        // partition ids produce three records and three returned Ids.
        foreach (int partId in request.PartitionIds)
        {
            // The check ignores case and deleted rows: "Xmas" clashes with a live "XMAS" in the
            // same partition, but not with one in another partition or one already soft-deleted.
            // Returning here skips the SaveChangesAsync after the loop.
            if (await db.HolidayDoorGroupTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { "Name" }));

            HolidayDoorGroupTimeZone result = new HolidayDoorGroupTimeZone(request.Name, request.Description) { PartitionId = partId };
            foreach (DoorHolidayTimeSpanRequest ts in request.TimeSpans)
                result.TimeSpans.Add(new HolidayDoorGroupTimeSpan(ts.StartTime, ts.StopTime, ts.Mode));

            db.HolidayDoorGroupTimeZones.Add(result);
            doorHolidayTimezones.Add(result);
            _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Added);
        }

        // The new records are saved in one call here, after every partition has passed its name
        // check.
        await db.SaveChangesAsync();

        // Partition linking runs after the save, once per created zone, using each zone's own
        // PartitionId.
        foreach (HolidayDoorGroupTimeZone tz in doorHolidayTimezones)
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Door_Holiday_TimeZones, tz.PartitionId, tz);

        return new OkObjectResult(new GenericMultiAddResponse
        {
            Ids = doorHolidayTimezones.Select(e => e.Id)
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_Door_Holiday_TimeZones)]
    [HttpPut("/api/DoorHolidayTimeZones/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        HolidayDoorGroupTimeZone? result = await db.HolidayDoorGroupTimeZones.FilterActorByPermission(session, Permissions.Edit_Door_Holiday_TimeZones)
               .FilterSoftDeleted()
               .Where(e => e.Id == id)
               .FirstOrDefaultAsync();

        if (result == null)
            return ReturnNotFoundError("id", id);

        // Only the properties present in request.Properties are bound onto the loaded entity; a
        // Name change is additionally passed through ValidateUniqueName.
        await ModelBinder.ModelBinder.Bind<HolidayDoorGroupTimeZone, MainDatabaseContext>(
            result,
            request.Properties,
            db,
            ModelBinderCustomCheck<HolidayDoorGroupTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName)
            );

        // Entity validation runs after binding, and a failure returns before SaveChangesAsync is
        // called below.
        if (!Validate(result))
            return await BaseController.ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Updated);

        // The response reports how many rows SaveChangesAsync wrote, including the activity record
        // if it is on this context.
        int changeCount = await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse
        {
            Changes = changeCount,
            Id = id
        });
    }
    /// <summary>
    /// Replaces every time span of a zone with the list in the request; the spans are loaded with
    /// the zone so the old ones can be removed.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Edit_Door_Holiday_TimeZones)]
    [HttpPut("/api/DoorHolidayTimeZones/{id}/TimeSpans")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayTimeSpans([FromRoute] int id, [FromBody] UpdateDoorHolidayTimeSpans request)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        HolidayDoorGroupTimeZone? result = await db.HolidayDoorGroupTimeZones.Include(e => e.TimeSpans)
                .FilterActorByPermission(session, Permissions.Edit_Door_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

        if (result == null)
            return ReturnNotFoundError("id", id);

        // Each old span is marked for deletion in the set; ToList takes a copy so the collection
        // is not changed while being enumerated.
        foreach (var existingTs in result.TimeSpans.ToList())
            db.HolidayDoorGroupTimeSpans.Remove(existingTs);

        // The navigation collection is emptied so that it holds only the new spans added next,
        // which are what Validate checks.
        result.TimeSpans.Clear();

        foreach (var tempTs in request.TimeSpans)
            result.TimeSpans.Add(new HolidayDoorGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

        // If validation fails, the removals and additions tracked above are never saved, so the
        // old spans remain stored.
        if (!Validate(result))
            return await BaseController.ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Updated);

        int changeCount = await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse
        {
            Changes = changeCount,
            Id = id
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Delete_Door_Holiday_TimeZones)]
    [HttpDelete("/api/DoorHolidayTimeZones/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorHolidayTimeZone([FromRoute] int id)
    {
        using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        HolidayDoorGroupTimeZone? result = await db.HolidayDoorGroupTimeZones.FilterActorByPermission(session, Permissions.Delete_Door_Holiday_TimeZones)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

        if (result == null)
            return ReturnNotFoundError("id", id);

        // Looks for any holiday door group that points at this zone through TimeZoneId, counting
        // only holidays whose DeletedOn is null; a zone used solely by deleted holidays may still
        // be deleted.
        bool holidayTimeZoneInUse = await db.Holidays.SelectMany(
                (holiday) => holiday.HolidayDoorGroups,
                (holiday, h1) => new { holiday, h1 })
            .Where(h =>
                   h.holiday.DeletedOn == null
                && h.h1.TimeZoneId == result.Id)
            .Select(h => h.h1)
            .AnyAsync();

        // A zone still in use is reported as a validation error on Id, and nothing is changed.
        if (holidayTimeZoneInUse)
            return await BaseController.ReturnValidationError(id, new ValidationResult(Validation.HolidayTimeZoneInUse, new[] { "Id" }));

        // The row is kept and marked through DoSoftDelete, so FindDoorHolidayTimeZone and this
        // action's own lookup stop returning it.
        result.DoSoftDelete();
        _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Deleted);

        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse(id));
    }

    /// <summary>
    /// Name check for the model binder: returns NameInUse when another live zone in the record's
    /// partition already has the name, ignoring case.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HolidayDoorGroupTimeZone record, System.Reflection.PropertyInfo property, object? value)
    {
        // A value that is not a string, such as null, skips the check and is treated as valid.
        if (value is string newName)
        {
            newName = newName.ToLower();

            // Excluding the record's own Id lets a zone keep its name or change only its case, for
            // example "Xmas" to "XMAS".
            bool conflicts = await db.HolidayDoorGroupTimeZones.Where(a =>
                    a.PartitionId == record.PartitionId
                    && a.Id != record.Id
                    && a.DeletedOn == null
                    && a.Name.ToLower() == newName).AnyAsync();

            if (conflicts)
                return new ValidationResult(Validation.NameInUse, new[] { "Name" });
        }
        return ValidationResult.Success;
    }
}
