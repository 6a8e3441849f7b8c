/*
 * Serves REST endpoints to list, fetch, add, update and soft-delete holiday user groups. Each
 * request first gets the database context and admin session, then narrows rows by the session's
 * permissions and by soft-delete state. Adding never inserts rows: it revives a soft-deleted row
 * in each requested partition, so a partition with no deleted row cannot take a new group. Updates
 * bind incoming properties with a per-partition, case-insensitive name check, and deletes are
 * refused while a live access privilege group refers to the group. Every write records an admin
 * activity entry before saving.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ModelBinder;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.UserHolidayGroupsService;

[ServiceDescription("User Holiday Group Service", "Manage user holiday groups")]
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class UserHolidayGroupsController : SydeRo
{
    public UserHolidayGroupsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, ProtectorNet.AdminActivity.IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    }

    #region Queries
    /// <summary>
    /// Both routes reach this method; on the plain route the permission route value is absent and
    /// stays null.
    /// </summary>
    [HttpGet("/api/UserHolidayGroups")]
    [HttpGet("/api/UserHolidayGroups/ByPrivilege/{Permission}")]
    public async Task<ActionResult<GenericPagedResponse<HolidayUserGroup>>> QueryUserHolidayGroups([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<HolidayUserGroup> request, [FromQuery] int? partitionId = null, CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // Permission narrowing and soft-delete filtering come before the caller's filter, so that
        // filter only sees rows the session may view.
        var query = db.HolidayUserGroups.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups, permission).FilterSoftDeleted().OptionalFilter(request.Filter);
        // Applied after the caller's filter, so a partition id narrows the results rather than
        // replacing that filter.
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);

        // Results are paged in ascending name order by default.
        var results = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(HolidayUserGroup.Name)));
        return new OkObjectResult(results);
    }

    [RequiresAccessToAnyPartition(Permissions.View_User_Holiday_Groups)]
    [HttpGet("/api/UserHolidayGroups/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<HolidayUserGroup>>> FindUserHolidayGroup([FromRoute] int id, CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // A group that is deleted or outside the session's permissions gives the same 404 as an id
        // that does not exist.
        var holidayGroup = await db.HolidayUserGroups.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups).FilterSoftDeleted().Where(a => a.Id == id).FirstOrDefaultAsync(ct);
        if (holidayGroup == null)
            return new NotFoundObjectResult(id);

        return new OkObjectResult(new GenericFindResponse<HolidayUserGroup>(holidayGroup));
    }
    #endregion

    #region CRUD Operations
    /// <summary>
    /// For each requested partition, reclaims one soft-deleted row, renames it and clears its
    /// deletion mark; the returned ids are those of the reclaimed rows.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.CreateHolidayUserGroup)]
    [HttpPost("/api/UserHolidayGroups")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericAddResponse>> AddUserHolidayGroup([FromBody] AddUserHolidayGroup request)
    {
        ActionResult? errorResult = null;
        if (!ValidateModelState(ref errorResult))
            return errorResult;

        var db = await GetDb();
        var session = await GetAdminSession();

        // A null or empty partition list is rejected before any partition permission check.
        if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
            return await ReturnValidationError(request, new[] { new ValidationResult(Lang.Validation.PartitionRequired) });

        if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.CreateHolidayUserGroup))
            return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

        List<HolidayUserGroup> entries = new();

        // Any failure inside this loop returns before SaveChangesAsync, so rows changed in earlier
        // iterations are not saved by this request.
        foreach (var partId in request.PartitionIds)
        {
            // The name clash check ignores case and only looks at live groups in the same
            // partition; for example "Summer" in partition 3 blocks "summer" in partition 3 but
            // not in partition 4.
            if (await db.HolidayUserGroups.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                return await ReturnValidationError(request, new[] { new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(HolidayUserGroup.Name) }) });

            // Takes any deleted row in the partition and keeps its existing Id, which is why the
            // response ids come from these rows.
            var holidayUserGroup = await db.HolidayUserGroups.Where(a => a.PartitionId == partId && a.DeletedOn != null).FirstOrDefaultAsync();

            if (holidayUserGroup == null)
                return await ReturnValidationError(request, new[] { new ValidationResult(Lang.Validation.HolidayGroupNoneAvailable) });

            // Clearing DeletedOn is what makes the row visible again to queries that use
            // FilterSoftDeleted.
            holidayUserGroup.DeletedOn = null;
            holidayUserGroup.Name = request.Name;
            holidayUserGroup.Description = request.Description;

            entries.Add(holidayUserGroup);

            _adminActivityFactory.Create(db, holidayUserGroup, ProtectorNet.CommonActors.ActivityType.Added);
        }
            
        await db.SaveChangesAsync();

        // Runs only after the save, once every revived row is persisted.
        foreach (var hg in entries)
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.CreateHolidayUserGroup, hg.PartitionId, hg);

        return new OkObjectResult(new GenericMultiAddResponse() { Ids = entries.Select(e => e.Id) });
    }

    [RequiresAccessToAnyPartition(Permissions.ModifyHolidayUserGroup)]
    [HttpPut("/api/UserHolidayGroups/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateUserHolidayGroup([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // The id, permission and soft-delete filters together mean that a deleted or unpermitted
        // group answers 404.
        var result = await db.HolidayUserGroups.Where(a => a.Id == id).FilterActorByPermission(session, Permissions.ModifyHolidayUserGroup).FilterSoftDeleted().FirstOrDefaultAsync();
        if (result == null)
            return ReturnNotFoundError(nameof(id), id);

        // ValidateUniqueName runs as a custom check on the Name property during binding.
        await result.Bind(request.Properties, db,
            ModelBinderCustomCheck<HolidayUserGroup, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName)
            );

        // A validation failure returns before SaveChangesAsync, so the bound changes are not
        // saved.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, result, ProtectorNet.CommonActors.ActivityType.Modified);

        // The row count from SaveChangesAsync is passed back as Changes.
        var changeCount = await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
    }

    [RequiresAccessToAnyPartition(Permissions.Delete_User_Holiday_Groups)]
    [HttpDelete("/api/UserHolidayGroups/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteUserHolidayGroup([FromRoute] int id)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var result = await db.HolidayUserGroups.Where(a => a.Id == id).FilterActorByPermission(session, Permissions.Delete_User_Holiday_Groups).FilterSoftDeleted().FirstOrDefaultAsync();
        if (result == null)
            return ReturnNotFoundError(nameof(id), id);

        // Only live access privilege groups count, so a deleted one that refers to this group
        // through HolidayTimeZoneGroupId does not block deletion.
        var inUse = await db.AccessPrivilegeGroups.Where(apg => apg.DeletedOn == null && apg.HolidayTimeZoneGroupId == result.Id).AnyAsync();

        if (inUse)
            return await ReturnValidationError(id, new[] { new ValidationResult(Lang.Validation.HolidayGroupInUse, new[] { nameof(HolidayUserGroup.Id) }) });
    
        // The row stays in the table, so Add can later reclaim it for the same partition.
        ServiceExtensionHelpers.DoSoftDelete(result);

        _adminActivityFactory.Create(db, result, ProtectorNet.CommonActors.ActivityType.Deleted);

        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse(id));
    }
    #endregion

    /// <summary>
    /// Returns a NameInUse error when another live group in the record's partition already has the
    /// name, ignoring case. The record's own Id is excluded, so changing only the casing of its own
    /// name passes.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HolidayUserGroup record, System.Reflection.PropertyInfo property, object? value)
    {
        // Non-string values, including null, skip the check and succeed.
        if (value is string newName)
        {
            newName = newName.ToLower();
            var conflicts = await db.HolidayUserGroups.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();

            if (conflicts)
                return new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(HolidayUserGroup.Name) });
        }

        return ValidationResult.Success;
    }
}
