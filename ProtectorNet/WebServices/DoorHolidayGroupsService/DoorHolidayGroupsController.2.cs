/*
 * Serves HTTP endpoints that list, fetch, create, update and soft-delete holiday door groups in
 * the database resolved for the current request. Each action first gets that database and the
 * admin session. Lookups then narrow HolidayDoorGroups to what the session may access for the
 * action and drop soft-deleted rows before any work is done. Creation makes one record per
 * requested partition, and partition access is granted only after saving, once each record has an
 * Id. Updates bind incoming properties onto the loaded record with a per-partition name check, and
 * deletes are refused while a live door still uses the group.
 */
using LinqKit;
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
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ProtectorNet.WebServices.DoorHolidayGroupsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class DoorHolidayGroupsController : SydeRo
{
    public DoorHolidayGroupsController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache)
        : base(
            multiTenantConfigurationManager,
            dbLocator,
            linkingManager,
            adminActivityFactory,
            privilegeCache)
    { }

    /// <summary>
    /// Both routes share this handler. Only the ByPrivilege route fills permission, which is passed
    /// to the filter alongside Read; on the plain route it stays null.
    /// </summary>
    [HttpGet("/api/DoorHolidayGroups")]
    [HttpGet("/api/DoorHolidayGroups/ByPrivilege/{Permission}")]
    public async Task<ActionResult<IPagedResultSet<HolidayDoorGroup>>>
    QueryDoorHolidayGroups(
        [FromRoute] Permissions? permission,
        [FromQuery] GenericPagedRequest<HolidayDoorGroup> request,
        [FromQuery] int? partitionId = null,
        CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var query = db.HolidayDoorGroups
            .FilterActorByPermission(session, Permissions.Read, permission)
            .FilterSoftDeleted()
            .OptionalFilter(request.Filter);

        // This runs after the permission filter, so it can only narrow the result and never widen
        // access.
        if (partitionId.HasValue)
        {
            query = query.Where(e => e.PartitionId == partitionId.Value);
        }

        // Name ascending is passed as the default ordering to the paging helper.
        var response = await DefaultPagedResponse(query, request, ct,
            new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") });
        return new OkObjectResult(response);
    }

    [RequiresAccessToAnyPartition(Permissions.Read)]
    [HttpGet("/api/DoorHolidayGroups/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<HolidayDoorGroup>>> FindDoorHolidayGroup(
        [FromRoute] int id,
        CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var holidayGroup = await db.HolidayDoorGroups
            .FilterActorByPermission(session, Permissions.Read)
            .FilterSoftDeleted()
            .Where(a => a.Id == id)
            .FirstOrDefaultAsync(ct);

        // A missing id, a soft-deleted row and a row the session cannot read all end here as the
        // same 404.
        if (holidayGroup == null)
            return ReturnNotFoundError("id", id);

        return new OkObjectResult(new GenericFindResponse<HolidayDoorGroup>(holidayGroup));
    }

    [RequiresAccessToAnyPartition(Permissions.Create)]
    [HttpPost("/api/DoorHolidayGroups")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericAddResponse>> AddDoorHolidayGroup(
        [FromBody] AddDoorHolidayGroup request)
    {
        if (!ValidateModelState(out var modelStateResult))
            return modelStateResult;

        var db = await GetDb();
        var session = await GetAdminSession();

        // A null or empty partition list is rejected instead of silently creating nothing.
        if (request.PartitionIds is null || request.PartitionIds.Count() == 0)
            return await ReturnValidationError(request,
                new ValidationResult(Validation.PartitionRequired));

        if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Create))
            return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

        var newGroups = new List<HolidayDoorGroup>();

        foreach (var partId in request.PartitionIds)
        {
            // Names must be unique within a partition, compared case-insensitively, ignoring
            // soft-deleted rows. A conflict in any partition returns before the save. For
            // PartitionIds [1, 2] with "MAIN" already in partition 2, the group queued for
            // partition 1 is never saved.
            if (await db.HolidayDoorGroups.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null &&
                a.Name.ToLower() == request.Name.ToLower()))
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));

            var newGroup = new HolidayDoorGroup(request.Name, request.Description)
            {
                PartitionId = partId
            };

            newGroups.Add(newGroup);
            db.HolidayDoorGroups.Add(newGroup);
            // Activity is recorded before the save, so it is persisted together with the new
            // groups.
            _adminActivityFactory.Create(db, newGroup, ActivityType.Added);
        }


        // Saving assigns the Ids that the partition grants below and the response depend on.
        await db.SaveChangesAsync();


        foreach (var group in newGroups)
        {
            // Access is granted once per new group, each against its own partition, and only after
            // the save.
            await db.InclusivePartitionAdd(session, _privilegeCache,
                Permissions.Create, group.PartitionId, group);
        }

        // Ids come back in the same order as request.PartitionIds.
        return new OkObjectResult(new GenericMultiAddResponse()
        {
            Ids = newGroups.Select(e => e.Id)
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Update)]
    [ServiceReturnType(typeof(GenericUpdateResponse))]
    [HttpPut("/api/DoorHolidayGroups/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayGroup(
        [FromRoute] int id,
        [FromBody] GenericUpdateRequest request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var result = await db.HolidayDoorGroups
            .FilterActorByPermission(session, Permissions.Update)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();

        if (result is null)
            return ReturnNotFoundError("id", id);

        // Each entry in request.Properties is applied to the tracked record, and Name changes go
        // through ValidateUniqueName.
        await ModelBinder.ModelBinder.Bind<HolidayDoorGroup, MainDatabaseContext>(result, request.Properties, db,
            ModelBinderCustomCheck<HolidayDoorGroup, MainDatabaseContext>.Create(a => a.Name,
                ValidateUniqueName));

        // On failure the method returns before SaveChangesAsync. The bound values stay on the
        // tracked entity but are not written.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, result, ActivityType.Updated);

        // The count reported by the save is returned to the caller as Changes.
        var changeCount = await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse()
        {
            Changes = changeCount,
            Id = id
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Delete)]
    [HttpDelete("/api/DoorHolidayGroups/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteDoorHolidayGroup(
        [FromRoute] int id)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var holidayGroup = await db.HolidayDoorGroups
            .FilterActorByPermission(session, Permissions.Delete)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();

        if (holidayGroup is null)
            return ReturnNotFoundError("id", id);

        // A door counts as using the group only if it belongs to the session's customer, is not
        // soft-deleted and its parent panel is not deleted. For example, a door on a deleted panel
        // does not block the delete.
        bool hasDoorAssignment = await db.Doors
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .AnyAsync(e =>
                e.HolidayTimeZoneGroupId == holidayGroup.Id &&
                e.ParentPanel.DeletedOn == null);

        if (hasDoorAssignment)
        {
            return await ReturnValidationError(id,
                new ValidationResult(Validation.HolidayGroupInUse,
                new[] { "Id" })
            );
        }

        // The row is marked deleted rather than removed, so FilterSoftDeleted hides it from every
        // action here.
        holidayGroup.DoSoftDelete();

        _adminActivityFactory.Create(db, holidayGroup, ActivityType.Deleted);

        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse(id));
    }

    /// <summary>
    /// Only string values are checked; a null or non-string value returns Success. The record's own
    /// Id is excluded, so renaming record 5 from "Main" to "main" finds only itself and passes. The
    /// check is scoped to record.PartitionId, matching the rule used when adding.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HolidayDoorGroup record,
        PropertyInfo property, object? value)
    {
        var newName = value as string;
        if (newName != null)
        {
            newName = newName.ToLower();
            var conflicts = await db.HolidayDoorGroups
                .AnyAsync(a => a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Id != record.Id
                && a.Name.ToLower() == newName);
            if (conflicts)
                return new ValidationResult(Validation.NameInUse, new[] { nameof(record.Name) });
        }

        return ValidationResult.Success;
    }
}
