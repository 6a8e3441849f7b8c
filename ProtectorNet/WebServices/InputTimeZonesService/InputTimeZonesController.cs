/*
 * Serves REST endpoints for input time zones: a paged query, a single lookup, property updates,
 * full replacement of time spans, creation across several partitions, and soft delete. Each action
 * opens its own database context through GetDb and gets the admin session. It then narrows
 * InputTimeZones with the session's permission filter and the soft-delete filter before it reads
 * or changes a record. Changes are staged on tracked entities, validated, paired with an admin
 * activity entry and written by one SaveChangesAsync, so a failed check returns before anything is
 * saved. Name uniqueness is case-insensitive, applies per partition, and is checked on create and
 * on rename.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ProtectorNet.WebServices.InputTimeZonesService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class InputTimeZonesController : SydeRo
{
    public InputTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, MultiTenant.Database.ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager, AdminActivity.IAdminActivityFactory adminActivityFactory, ProtectorNet.Auth.Abstract.IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    }

    /// <summary>
    /// Query
    /// </summary>
    [HttpGet("/api/InputTimeZones")]
    [HttpGet("/api/InputTimeZones/ByPrivilege/{permission}")]
    public async Task<ActionResult<GenericPagedResponse<InputTimeZone>>> QueryInputTimeZones([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<InputTimeZone> request, [FromQuery] int? partitionId = null, CancellationToken ct = default)
    {
        // Both routes land here, and permission is null on the plain route; it is passed to the
        // filter together with the fixed Read permission.
        using var db = await GetDb();
        var session = await GetAdminSession();
        var query = db.InputTimeZones
               .FilterActorByPermission(session, Permissions.View_Input_TimeZones, permission)
               .FilterSoftDeleted()
               .OptionalFilter(request.Filter);


        // This is applied after the permission and soft-delete filters, so it can only shrink the
        // set the session may already see.
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);


        // Name ascending is passed as the default ordering for the paged result.
        var result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(InputTimeZone.Name)));
        return new OkObjectResult(result);
    }

    [HttpGet("/api/InputTimeZones/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [RequiresAccessToAnyPartition(Permissions.View_Input_TimeZones)]
    public async Task<ActionResult<GenericFindResponse<InputTimeZone>>> FindInputTimeZone([FromRoute] int id, CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // TimeSpans are loaded eagerly so the returned zone carries its weekly spans. A zone that
        // is deleted, or that the permission filter hides, gives the same 404 as an unknown id.
        var timeZone = await db.InputTimeZones
            .Include(e => e.TimeSpans)
            .FilterActorByPermission(session, Permissions.View_Input_TimeZones)
            .FilterSoftDeleted()
            .Where(a => a.Id == id)
            .FirstOrDefaultAsync(ct);

        if (timeZone == null)
            return ReturnNotFoundError(nameof(id), id);

        return new OkObjectResult(new GenericFindResponse<InputTimeZone>(timeZone));
    }

    [HttpPut("/api/InputTimeZones/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [RequiresAccessToAnyPartition(Permissions.Edit_Input_TimeZones)]
    public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var result = await db.InputTimeZones
            .FilterActorByPermission(session, Permissions.Edit_Input_TimeZones)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == id);

        if (result == null)
            return ReturnNotFoundError(nameof(id), id);

        // Copies request.Properties onto the tracked entity, and the custom check sends any Name
        // value through ValidateUniqueName against this same context.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
            ModelBinderCustomCheck<InputTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName)
            );

        // On failure the action returns before SaveChangesAsync, so the bound values are never
        // written and are dropped when the context is disposed.
        if (!Validate(result))
        {
            return await ReturnValidationError(request, LastValidationResults.ToArray()); // invalid model
        }

        // The log entry is created before the save so that it is written by the same
        // SaveChangesAsync as the change.
        _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Updated);
        int changeCount = await db.SaveChangesAsync();
        return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
    }

    [HttpPut("/api/InputTimeZones/{id}/TimeSpans")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [RequiresAccessToAnyPartition(Permissions.Edit_Input_TimeZones)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateInputTimeSpans([FromRoute] int id, [FromBody] UpdateInputTimeSpans request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Include loads the current spans so the loop below can remove them.
        var result = await db.InputTimeZones
            .Include(e => e.TimeSpans)
            .FilterActorByPermission(session, Permissions.Edit_Input_TimeZones)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == id);

        if (result == null)
            return ReturnNotFoundError(nameof(id), id);

        // The loop runs over a copy because the tracked collection is changed while spans are
        // removed. This is a replacement, not a merge: a zone with three spans and a request with
        // two ends with exactly the two new spans, and the three old rows are deleted on save.
        foreach (var existingTs in result.TimeSpans.ToList())
            db.InputTimeSpans.Remove(existingTs);
        result.TimeSpans.Clear();

        foreach (var tempTs in request.TimeSpans)
            result.TimeSpans.Add(new Db.InputTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode) { TimeZone = result });

        // Validation runs on the rebuilt zone. If it fails, the staged deletes and inserts are
        // never saved.
        if (!Validate(result))
        {
            return await ReturnValidationError(request, LastValidationResults.ToArray()); // invalid model
        }

        _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Updated);
        int changeCount = await db.SaveChangesAsync();
        return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
    }

    [HttpPost("/api/InputTimeZones")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [RequiresAccessToAnyPartition(Permissions.Add_Input_TimeZones)]
    public async Task<ActionResult<GenericAddResponse>> AddInputTimeZone([FromBody] AddInputTimeZone request)
    {
        // Model-state errors are returned before any database work is done.
        if (!ValidateModelState(out ActionResult? error))
            return error;

        using var db = await GetDb();
        var session = await GetAdminSession();

        // A null or empty partition list is rejected, because each partition produces one zone.
        if ((request.PartitionIds == null) || (request.PartitionIds.Count() == 0)) return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));
        // A partition the session cannot create in is reported as not found rather than as a
        // validation error.
        if (await ValidatePartitionSelection(request, session, request.PartitionIds!, Permissions.Add_Input_TimeZones) == false) return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);


        var timeZones = new List<Db.InputTimeZone>();
        foreach (var partId in request.PartitionIds!)
        {
            // The name is checked against saved, undeleted zones in each partition, ignoring case.
            // Any conflict ends the whole request before the save, so a request for partitions 1
            // and 2, where only 2 already uses the name, creates nothing.
            if (await db.InputTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower())) return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, [nameof(request.Name)]));

            // Each partition gets its own zone and its own copies of the requested spans.
            var timeZone = new Db.InputTimeZone(request.Name, request.Description) { PartitionId = partId };
            foreach (var ts in request.TimeSpans)
                timeZone.TimeSpans.Add(new Db.InputTimeSpan(ts.DayOfWeek, ts.StartTime, ts.StopTime, ts.Mode));
            db.InputTimeZones.Add(timeZone);
            timeZones.Add(timeZone);
            _adminActivityFactory.Create(db, timeZone, CommonActors.ActivityType.Added);
        }
        // A single save inserts all the zones, their spans and their log entries, and EF then
        // fills in the generated Ids.
        await db.SaveChangesAsync();

        // This runs after the save, so each zone passed in already has its database Id.
        foreach (var e in timeZones)
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Input_TimeZones, e.PartitionId, e);

        // The Ids come back in the same order as request.PartitionIds.
        return new OkObjectResult(new GenericMultiAddResponse() { Ids = timeZones.Select(e => e.Id) });

    }

    [HttpDelete("/api/InputTimeZones/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [RequiresAccessToAnyPartition(Permissions.Delete_Input_TimeZones)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteInputTimeZone([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var result = await db.InputTimeZones
            .FilterActorByPermission(session, Permissions.Delete_Input_TimeZones)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == id);

        if (result == null)
            return ReturnNotFoundError(nameof(id), id);


        // Check if time zone is used in any active panels
        var isUsed = await db.IOInputConfigurationItems
            .BindCustomer(session.CustomerId)
            .AnyAsync(a => a.TimeZoneId == result.Id && a.ParentPanel.DeletedOn == null);

        // A zone still referenced by an input configuration on an undeleted panel cannot be
        // deleted; panels that are already deleted do not block it.
        if (isUsed)
        {
            return await ReturnValidationError(id, new ValidationResult(Lang.Validation.TimeZoneInUse, [nameof(result.Id)]));
        }

        // The zone is marked through its own method rather than removed from the DbSet, so the row
        // stays in the table.
        result.DoSoftDelete();

        _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Deleted);
        await db.SaveChangesAsync();
        return new OkObjectResult(new GenericDeleteResponse(id));
    }

    /// <summary>
    /// Custom check used by Put when binding Name. It returns a NameInUse result when another
    /// undeleted zone in the same partition has the new name, ignoring case, and Success otherwise.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, InputTimeZone record, PropertyInfo property, object? value)
    {
        // A null or non-string value skips the lookup and is treated as valid.
        if (value is string newName)
        {
            newName = newName.ToLower();
            // Both sides are lowercased, so renaming to "night" conflicts with an existing "Night"
            // in the same partition, while soft-deleted zones never conflict.
            bool conflicts = await db.InputTimeZones.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
            if (conflicts) return new ValidationResult(Lang.Validation.NameInUse, [nameof(InputTimeZone.Name)]);
        }
        return ValidationResult.Success; // valid
    }
}
