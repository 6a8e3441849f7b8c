/*
 * Serves HTTP endpoints that list, fetch, add, edit, replace the time spans of, and soft-delete
 * output time zones for the caller's tenant. Every action first gets the tenant database and the
 * admin session, then narrows OutputTimeZones with FilterActorByPermission and FilterSoftDeleted,
 * so records the caller may not see and deleted records both come back as not found. Each write
 * hands the same context to the admin activity factory before SaveChangesAsync. Names stay unique
 * per partition, case-insensitively, among rows whose DeletedOn is null: AddOutputTimeZone checks
 * this inline, and UpdateOutputTimeZone checks it through ValidateUniqueName during model binding.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.OutputTimeZonesService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[ServiceDescription("Output Time Zones Service", "Manage Output timezones")]
public class OutputTimeZonesController : SydeRo
{
    public OutputTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

    #region QUERY

    /// <summary>
    /// On the plain route permission is null; the ByPrivilege route supplies it, and it is passed
    /// to FilterActorByPermission next to View_Output_TimeZones.
    /// </summary>
    [HttpGet("/api/OutputTimeZones")]
    [HttpGet("/api/OutputTimeZones/ByPrivilege/{Permission}")]
    public async Task<ActionResult<GenericPagedResponse<OutputTimeZone>>> QueryOutputTimeZones([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<OutputTimeZone> request, [FromQuery] int? partitionId = null, CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var query = db.OutputTimeZones.FilterActorByPermission(session, Permissions.View_Output_TimeZones, permission).FilterSoftDeleted().OptionalFilter(request.Filter);
        // Applied after the permission filter, so the partition filter can only narrow the visible
        // set further.
        if (partitionId.HasValue) query = query.Where(e => e.PartitionId == partitionId.Value);

        // Name ascending is passed to DefaultPagedResponse as the default order definition.
        var result = await DefaultPagedResponse(query, request, ct,
            new OrderByDefinition(OrderByDirection.Ascending, nameof(OutputTimeZone.Name)));
        return new OkObjectResult(result);
    }

    [RequiresAccessToAnyPartition(Permissions.View_Output_TimeZones)]
    [HttpGet("/api/OutputTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<OutputTimeZone>>> FindOutputTimeZone([FromRoute] int id, CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // Only this lookup includes TimeSpans, so a single-record fetch returns the spans and the
        // list query does not.
        var timeZone = await db.OutputTimeZones.FilterActorByPermission(session, Permissions.View_Output_TimeZones).FilterSoftDeleted()
            .Include(e => e.TimeSpans).Where(e => e.Id == id).FirstOrDefaultAsync(ct);
        if (timeZone == null) return ReturnNotFoundError(nameof(id), id);

        return new OkObjectResult(new GenericFindResponse<OutputTimeZone>(timeZone));
    }

    #endregion QUERY

    #region ADD

    [RequiresAccessToAnyPartition(Permissions.Add_Output_TimeZones)]
    [HttpPost("/api/OutputTimeZones")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericAddResponse>> AddOutputTimeZone([FromBody] AddOutputTimeZone request)
    {
        // Model-state errors return before any database or session work.
        if (!ValidateModelState(out var actionResult)) return actionResult!;
        var db = await GetDb();
        var session = await GetAdminSession();
        // An empty or missing partition list is rejected, because one zone is created for each
        // partition.
        if (request.PartitionIds == null || request.PartitionIds.Count() == 0) return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));
        // A partition outside the caller's Add_Output_TimeZones access is reported as not found on
        // PartitionIds.
        if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Output_TimeZones)) return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

        var addList = new List<OutputTimeZone>();
        // Distinct makes duplicate ids count once: [3, 3, 5] creates two zones with the same name
        // and spans, one in partition 3 and one in partition 5.
        foreach (var partId in request.PartitionIds.Distinct())
        {
            // Only saved, undeleted rows are checked, case-insensitively. A conflict in a later
            // partition returns before SaveChangesAsync, so zones already queued for earlier
            // partitions are not written.
            if (await db.OutputTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower())) return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(OutputTimeZone.Name) }));
            var ot = new OutputTimeZone(request.Name, request.Description) { PartitionId = partId };
            // Each partition's zone gets its own new OutputTimeSpan objects built from the
            // request.
            foreach (var tempTs in request.TimeSpans) ot.TimeSpans.Add(new OutputTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));
            db.OutputTimeZones.Add(ot);
            addList.Add(ot);

            _adminActivityFactory.Create(db, ot, ActivityType.Added);
        }

        // Saving happens before the inclusive-privilege loop, so each zone already has its
        // database Id when it is passed on and when Ids are read for the response.
        await db.SaveChangesAsync();
        foreach (var a in addList)
            await ProtectorNet.Auth.InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache, Permissions.Add_Output_TimeZones, a.PartitionId, a);
        // Ids follow the order of the distinct partition ids.
        return new OkObjectResult(new GenericMultiAddResponse() { Ids = addList.Select(e => e.Id) });
    }

    #endregion ADD

    #region UPDATE

    [RequiresAccessToAnyPartition(Permissions.OutputTimeZoneUpdate)]
    [HttpPut("/api/OutputTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // TimeSpans are not loaded here; this endpoint changes only the zone's own properties.
        var result = await db.OutputTimeZones.FilterActorByPermission(session, Permissions.OutputTimeZoneUpdate).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(id), id);

        // The binder applies request.Properties to the tracked entity. A change to Name also runs
        // ValidateUniqueName.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
            ModelBinderCustomCheck<OutputTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));
        // Validation runs on the bound entity, and a failure returns before SaveChangesAsync, so
        // nothing is persisted.
        if (!Validate(result)) return await ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        // Changes reports the count SaveChangesAsync returns.
        var changeCount = await db.SaveChangesAsync();
        return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
    }

    [RequiresAccessToAnyPartition(Permissions.OutputTimeZoneUpdate)]
    [HttpPut("/api/OutputTimeZones/{Id}/TimeSpans")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateOutputTimeSpans([FromRoute] int id, [FromBody] UpdateOutputTimeSpans request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // delete existing TSs
        var result = await db.OutputTimeZones.Include(e => e.TimeSpans).FilterActorByPermission(session, Permissions.OutputTimeZoneUpdate).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(id), id);
        // Super inefficent but we are dealing with small datasets
        foreach (var existingTs in result.TimeSpans.ToList()) db.OutputTimeSpans.Remove(existingTs);
        // After removing each tracked span, clearing the collection keeps removed entities out of
        // it before the new spans are added. For example, a zone with three spans and a request
        // with two leads to three deletes and two inserts.
        result.TimeSpans.Clear();
        // An empty request list leaves the zone with no spans, unless Validate rejects that.
        foreach (var tempTs in request.TimeSpans)
        {
            result.TimeSpans.Add(new OutputTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));
        }
        // If validation fails, the removals and additions stay unsaved.
        if (!Validate(result)) return await ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        var changeCount = await db.SaveChangesAsync();
        return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
    }

    #endregion UPDATE

    #region DELETE

    /// <summary>
    /// On the route without an Id, id keeps the int default of 0.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Delete_Output_TimeZones)]
    [HttpDelete("/api/OutputTimeZones")]
    [HttpDelete("/api/OutputTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteOutputTimeZone([FromRoute] int id)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var result = await db.OutputTimeZones.FilterActorByPermission(session, Permissions.Delete_Output_TimeZones).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(id), id);

        // Deletion is refused while any IO relay configuration item of the session's customer
        // references this zone and its parent panel has a null DeletedOn.
        if (await db.IORelayConfigurationItems.BindCustomer(session.CustomerId).Where(a => a.TimeZoneId == result.Id && a.ParentPanel.DeletedOn == null).AnyAsync()) return await ReturnValidationError(id, new ValidationResult(Lang.Validation.TimeZoneInUse, new[] { nameof(OutputTimeZone.Id) }));

        // The row is kept. It drops out of FilterSoftDeleted queries and out of the name checks
        // here, which only count rows with a null DeletedOn.
        result.DoSoftDelete();

        _adminActivityFactory.Create(db, result, ActivityType.Deleted);

        await db.SaveChangesAsync();
        return new OkObjectResult(new GenericDeleteResponse(id));
    }

    #endregion DELETE

    // field specific validation
    private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, OutputTimeZone record, PropertyInfo property, object? value)
    {
        // A null or non-string value skips the check and counts as valid.
        var newName = value as string;
        if (newName != null)
        {
            newName = newName.ToLower();
            // Excluding the record's own Id lets a zone keep or re-case its own name, for example
            // renaming "Night" to "night". Only zones in the record's PartitionId count as
            // conflicts.
            var conflicts = await db.OutputTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
            if (conflicts) return new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(OutputTimeZone.Name) });
        }
        // The null-forgiving operator only satisfies the non-nullable return type.
        return ValidationResult.Success!;
    }
}
