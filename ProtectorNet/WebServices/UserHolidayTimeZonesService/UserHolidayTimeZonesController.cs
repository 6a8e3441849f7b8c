/*
 * Exposes REST endpoints over holiday user group time zones, each tied to one partition and
 * soft-deleted by setting DeletedOn instead of removing the row. Every endpoint opens a tenant
 * database, gets the admin session, and narrows queries to rows that session may act on before
 * reading or changing anything. Creation never inserts rows: it revives one soft-deleted row per
 * requested partition, so the number of zones per partition is fixed by the rows already stored.
 * Renames are checked for case-insensitive uniqueness within the partition, and a zone still
 * referenced by a live holiday cannot be deleted.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.AdminActivity;

namespace ProtectorNet.WebServices.UserHolidayTimeZonesService;

/// <summary>
/// Each action adds its own permission check, either through an attribute or through
/// FilterActorByPermission on the query.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class UserHolidayTimeZonesController : SydeRo
{
    public UserHolidayTimeZonesController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        MultiTenant.Database.ITenantDatabaseLocator dbLocator,
        ACE.Server.ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        Auth.Abstract.IPrivilegeCache privilegeCache)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

    #region HTTP GETs

    /// <summary>Returns a page of user holiday time zones users.</summary>
    ///<remarks>
    /// Sample request:
    ///
    ///     {
    ///        "filter": {
    ///             "expression": a == 1,
    ///             "parameters":["Name"]
    ///        },
    ///        "orderBy": [
    ///          {
    ///             "direction": 0,
    ///             "orderByColumn": "Name"
    ///          }
    ///        ],
    ///        "page": "0",
    ///        "pageSize": "25"
    ///     }
    /// </remarks>
    /// <param name="request">The page number must start at "1". The PageSize number must start at "0". If sorting is required, the OrderBy property must be full filled and the Direction property must have a value via the DTO enumaretion (zero index) asc=0 desc=1. The Filter property must be full filled, if an expression is used, the parameters are the property names within the user holiday time zone model. The expression string will be replaced to mimic the conditions entered.</param>
    /// <param name="partitionId">Optional parameter that allows to get the model from specific partition.</param>
    [ServiceReturnType(typeof(GenericPagedResponse<HolidayUserGroupTimeZone>))]
    [HttpGet("/api/UserHolidayTimeZones")]
    [HttpGet("/api/UserHolidayTimeZones/ByPrivilege/{permission}")]

    public async Task<ActionResult<GenericPagedResponse<HolidayUserGroupTimeZone>>> QueryUserHolidayTimeZones([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<HolidayUserGroupTimeZone> request, [FromQuery] int? partitionId = null, CancellationToken ct = default)
    {
        // The context is disposed when the action returns, so any tracked but unsaved changes are
        // discarded with it.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // Rows the session lacks permission for and soft-deleted rows are removed before the
        // caller's filter is applied, so a filter can never bring back hidden rows.
        var query = db.HolidayUserGroupTimeZones.FilterActorByPermission(
                session,
                Permissions.View_User_Holiday_TimeZones, permission)
            .FilterSoftDeleted()
            .OptionalFilter(request.Filter);

        // Applied after the permission filter, so a partition the session cannot see gives an
        // empty page rather than an error.
        if (partitionId != null)
            query = query.Where(e => e.PartitionId == partitionId);

        // Name is passed as the default ordering for requests that give no OrderBy.
        var result = await this.DefaultPagedResponse(query, request, ct, new OrderByDefinition{PropertyName = nameof(HolidayUserGroupTimeZone.Name)});

        return new OkObjectResult(result);
    }

    /// <summary>Returns the user holiday time zone with the given ID.</summary>
    /// <param name="id">The ID of the user holiday time zone we want to retrieve.</param>
    [RequiresAccessToAnyPartition(Permissions.View_User_Holiday_TimeZones)]
    [HttpGet("/api/UserHolidayTimeZones/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<HolidayUserGroupTimeZone>>> FindUserHolidayTimeZone([FromRoute] int id, CancellationToken ct = default)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // TimeSpans are loaded here because the response returns the zone together with its spans.
        var timeZone = await db.HolidayUserGroupTimeZones.Include(e => e.TimeSpans)
            .FilterActorByPermission(session, Permissions.View_User_Holiday_TimeZones)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync(ct);
        
        // A zone that exists but is soft-deleted or outside the session's permissions gives the
        // same not-found response as a missing ID.
        if (timeZone == null) return ReturnNotFoundError(nameof(id), id);

        return new OkObjectResult(new GenericFindResponse<HolidayUserGroupTimeZone>(timeZone));
    }
    #endregion
    
    #region HTTP POST
    /// <summary>Creates a new user holiday time zone.</summary>
    /// <remarks>
    /// Sample request:
    ///
    ///     {
    ///         "name": "Most Holidays closed",
    ///         "description": "",
    ///         "timeSpans":
    ///         [
    ///             {
    ///                 "mode": 0,
    ///                 "startTime": 0,
    ///                 "stopTime": 86399
    ///             }
    ///         ]
    ///     }
    /// </remarks>
    /// <response code="200">The IDs of the newly created user holiday time zones are returned.</response>
    [RequiresAccessToAnyPartition(Permissions.Add_User_Holiday_TimeZones)]
    [HttpPost("/api/UserHolidayTimeZones")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericAddResponse>> AddUserHolidayTimeZone([FromBody] AddUserHolidayTimeZone request) 
    {
        if (!ValidateModelState(out var result)) return result;

        await using var db = await GetDb();
        var session = await GetAdminSession();

        // A null list and an empty list are rejected alike, because each partition in the list
        // yields one zone.
        if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
            return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));
        
        // A partition outside the session's permission is reported as not found.
        if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_User_Holiday_TimeZones)) return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);
        

        var inserted = new List<HolidayUserGroupTimeZone>();
        // Each partition is handled in turn and every early return comes before SaveChangesAsync.
        // For example, with partitions [1, 2], if partition 2 has a name clash or no free slot,
        // the changes already tracked for partition 1 are never saved.
        foreach (var partId in request.PartitionIds)
        {
            //Make sure this user Holiday time zone name is not already in use in this partition
            if (inserted.Any(i => i.PartitionId == partId) || await db.HolidayUserGroupTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] {nameof(request.Name)}));
            
            //locate a deleted TimeZone to reuse
            Expression<Func<HolidayUserGroupTimeZone, bool>> exp = 
                (a) => a.DeletedOn != null && a.PartitionId == partId;
            // Only soft-deleted rows in this partition qualify, and the first one the database
            // returns is reused with its existing Id.
            var deletedRecord = await db.HolidayUserGroupTimeZones.Include(e => e.TimeSpans).FirstOrDefaultAsync(exp);
            // With no soft-deleted row left in the partition, the whole request fails, because
            // this endpoint never adds rows.
            if (deletedRecord == null) return await ReturnValidationError(request, new ValidationResult(Validation.HolidayGroupNoneAvailable, Array.Empty<string>()));
            
            //delete legacy TimeSpans
            foreach (var ts in deletedRecord.TimeSpans.ToList()) db.HolidayUserGroupTimeSpans.Remove(ts);
            // The spans were marked for removal above; clearing the navigation as well keeps them
            // from staying attached to the revived zone.
            deletedRecord.TimeSpans.Clear();
            
            // Each reused zone gets fresh span entities, so no span object is shared between
            // partitions.
            foreach (var tempTs in request.TimeSpans)
                deletedRecord.TimeSpans.Add(new HolidayUserGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));
            
            // Clearing DeletedOn is what revives the row, so FilterSoftDeleted and the name checks
            // treat it as live again.
            deletedRecord.DeletedOn = null;
            deletedRecord.Name = request.Name;
            deletedRecord.Description = request.Description;
            inserted.Add(deletedRecord);
            
            // One activity entry is recorded per revived zone, inside the same context, so it is
            // saved along with the zone.
            _adminActivityFactory.Create(db, deletedRecord, ActivityType.Added);
        }

        // A single save commits every partition's changes together.
        await db.SaveChangesAsync();
        
        // Runs for each revived zone only after the save, using that zone's own partition.
        foreach (var insertedRecord in inserted) await InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache, Permissions.Add_User_Holiday_TimeZones, insertedRecord.PartitionId, insertedRecord);
        
        // The Ids follow the order of PartitionIds in the request.
        return new OkObjectResult(new GenericMultiAddResponse
        {
            Ids = inserted.Select(e => e.Id)
        });
    }

    #endregion
    #region HTTP PUT

    /// <summary>Updates an user holiday time zone.</summary>
    /// <response code="200">A successful message is returned.</response>
    [RequiresAccessToAnyPartition(Permissions.Edit_User_Holiday_TimeZones)]
    [HttpPut("/api/UserHolidayTimeZones/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateUserHolidayTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // TimeSpans are not loaded because only scalar properties are bound here; spans have their
        // own endpoint.
        var result = await db.HolidayUserGroupTimeZones.FilterActorByPermission(session, Permissions.Edit_User_Holiday_TimeZones)
            .FilterSoftDeleted()
            .Where(e => e.Id == id).FirstOrDefaultAsync();
        
        if (result == null) return ReturnNotFoundError(nameof(id), id);
        
        // Copies the requested property values onto the tracked entity, and any value bound to
        // Name goes through ValidateUniqueName.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
            ModelBinderCustomCheck<HolidayUserGroupTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

        // Validation runs on the entity after binding, so a rejected update returns before
        // SaveChangesAsync and nothing is written.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        
        _adminActivityFactory.Create(db, result, ActivityType.Modified);
        // The count of affected rows, activity entries included, is returned as Changes.
        var changeCount = await db.SaveChangesAsync();
        
        return new OkObjectResult(new GenericUpdateResponse
        {
            Changes = changeCount,
            Id = id,
        });
    }

    /// <summary>Updates the TimeSpans of a user holiday time zone.</summary>
    /// <response code="200">A successful message is returned.</response>
    [RequiresAccessToAnyPartition(Permissions.Edit_User_Holiday_TimeZones)]
    [HttpPut("/api/UserHolidayTimeZones/{id}/TimeSpans")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateUserHolidayTimeSpans([FromRoute] int id, [FromBody] UpdateUserHolidayTimeSpans request)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // The spans must be loaded so the existing ones can be removed before being replaced.
        var result = await db.HolidayUserGroupTimeZones.Include(e => e.TimeSpans).FilterActorByPermission(session, Permissions.Edit_User_Holiday_TimeZones)
            .FilterSoftDeleted()
            .Where(e => e.Id == id).FirstOrDefaultAsync();

        if (result == null) return ReturnNotFoundError(nameof(id), id);
        
        // The loop walks a copied list, so removing entities does not change the collection being
        // enumerated.
        foreach (var existingTs in result.TimeSpans.ToList()) db.HolidayUserGroupTimeSpans.Remove(existingTs);
        result.TimeSpans.Clear();

        // The request's list replaces the old spans completely. An empty list leaves the zone with
        // no spans unless Validate rejects that.
        foreach (var tempTs in request.TimeSpans)
            result.TimeSpans.Add(new HolidayUserGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

        // Validation runs after the replacement, so on failure the removals and additions stay
        // unsaved.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        
        _adminActivityFactory.Create(db, result, ActivityType.Modified);
        var changeCount = await db.SaveChangesAsync();
        
        return new OkObjectResult(new GenericUpdateResponse
        {
            Changes = changeCount,
            Id = id,
        });
    }
    
    /// <summary>
    /// Checks a new Name against live zones in the same partition, ignoring letter case and the
    /// record itself. For example, renaming zone 7 in partition 2 to "Closed" fails if live zone 9
    /// in partition 2 is named "CLOSED", but succeeds if zone 9 is soft-deleted or belongs to
    /// partition 3.
    /// </summary>
    private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayUserGroupTimeZone record,
        PropertyInfo property, object value)
    {
        // A value that is not a string, null included, skips the check and passes.
        if (value is string newName)
        {
            // Both sides are lowercased so the comparison ignores letter case.
            newName = newName.ToLower();
            var conflicts = await db.HolidayUserGroupTimeZones.Where(a =>
                a.Id != record.Id &&
                a.PartitionId == record.PartitionId &&
                a.DeletedOn == null &&
                a.Name.ToLower() == newName).AnyAsync();

            if (conflicts) return new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(HolidayUserGroupTimeZone.Name) });
        }

        // Reached when the value is not a string or no conflicting name was found.
        return ValidationResult.Success;
    }
    #endregion

    #region Delete
    /// <summary>Deletes a User Holiday Time Zone given its ID.</summary>
    /// <remarks>Please note: if the time zone id is currently assigned to a <see cref="Holiday"/>, it'll return a message stating it's <see cref="Lang.Validation.HolidayGroupInUse"/>.</remarks>
    /// <param name="id">The ID of the user holiday time zone we want to delete.</param>
    [RequiresAccessToAnyPartition(Permissions.Delete_User_Holiday_TimeZones)]
    [HttpDelete("/api/UserHolidayTimeZones/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)] // 400 if holidays are attached
    public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
    {
        await using var db = await GetDb();
        var session= await GetAdminSession();

        // The delete permission is applied by the query itself, so a zone the session cannot
        // delete looks missing.
        var result = await db.HolidayUserGroupTimeZones.FilterActorByPermission(session, Permissions.Delete_User_Holiday_TimeZones)
            .FilterSoftDeleted()
            .Where(a=>a.Id == id).FirstOrDefaultAsync();

        if (result == null)
            return ReturnNotFoundError(nameof(id),id);

        // Flattens each holiday's user groups and looks for any group using this zone under a
        // holiday that is not soft-deleted. Groups under deleted holidays do not block the
        // deletion.
        var isAttached = await db.Holidays.SelectMany(holiday => holiday.HolidayUserGroups, (holiday, h1)=> new{holiday, h1})
                                          .Where(a=>a.holiday.DeletedOn==null && a.h1.TimeZoneId == result.Id)
                                          .Select(a=> a.h1).AnyAsync();

        // A zone that is still in use is reported as a validation error and left unchanged.
        if (isAttached) 
            return await ReturnValidationError(result.Id, new ValidationResult(Validation.HolidayGroupInUse, new[] { nameof(GenericDeleteResponse.Id) }));

        //soft delete
        result.DoSoftDelete();
        
        // The delete activity is recorded in the same save as the soft delete, so the row stays in
        // place and can later be reused by creation.
        _adminActivityFactory.Create(db, result, ActivityType.Deleted);
        await db.SaveChangesAsync();
        
        // Echoes the requested ID back to the caller.
        return new OkObjectResult(new GenericDeleteResponse(id));
    }        
    #endregion
}
