/*
 * Serves a REST API over user time zones: paged listing, lookup of one zone with its time spans,
 * adding a zone to one or more partitions, property updates, wholesale replacement of time spans,
 * and soft deletion. Each action opens the tenant database with GetDb, takes the caller's session
 * from GetAdminSession and narrows its queries with FilterActorByPermission and FilterSoftDeleted
 * before reading or changing rows. The write actions stage their changes on the tracked context,
 * call _adminActivityFactory.Create, and then call SaveChangesAsync once, so a validation return
 * before that point skips the save. Zones whose CustomerIdentifier is 0 are refused by update,
 * span replacement and delete. Names must be unique per partition, compared in lower case among
 * rows whose DeletedOn is null.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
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
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.UserTimeZonesService;

/// <summary>
/// Requests may authenticate with either the Cookies or the apikey scheme; every action except the
/// listing adds a RequiresAccessToAnyPartition check, and the queries themselves filter by
/// permission on top of that.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class UserTimeZonesController : SydeRo
{
    /// <summary>
    ///     Service constructor.
    /// </summary>
    public UserTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager,
                                   ITenantDatabaseLocator           dbLocator,
                                   ILinkingManager                  linkingManager,
                                   IAdminActivityFactory            adminActivityFactory,
                                   IPrivilegeCache                  privilegeCache)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

    /// <summary>
    ///     Queries user time zones.
    /// </summary>
    /// <param name="permission">A desiered permission on the user time zone.</param>
    /// <param name="request">Paging and filtering information.</param>
    /// <param name="partitionId">A partition to query from.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Paged response of user time zones.</returns>
    [HttpGet("/api/UserTimeZones")]
    [HttpGet("/api/UserTimeZones/ByPrivilege/{Permission}")]
    public async Task<ActionResult<GenericPagedResponse<UserTimeZone>>> QueryUserTimeZones([FromRoute] Permissions?                    permission,
                                                                                           [FromQuery]  GenericPagedRequest<UserTimeZone> request,
                                                                                           [FromQuery]  int?                              partitionId = null,
                                                                                           CancellationToken                              ct          = default)
    {
        var db     = await GetDb();
        var session = await GetAdminSession();
        // The route permission is null on the plain /api/UserTimeZones route and is set only by
        // the ByPrivilege route; it is passed together with QueryUserTimeZones to
        // FilterActorByPermission, and the caller's request.Filter is then applied through
        // OptionalFilter.
        var query = db.UserTimeZones.FilterActorByPermission(session, Permissions.QueryUserTimeZones, permission).FilterSoftDeleted()
             .OptionalFilter(request.Filter);
        // Without partitionId the result covers every partition the permission filter lets
        // through; with it only that partition's rows remain, e.g. partitionId=3 keeps rows whose
        // PartitionId is 3.
        if (partitionId.HasValue)
            query = query.Where(e => e.PartitionId == partitionId.Value);
        // Name ascending is the default ordering handed to DefaultPagedResponse, which also
        // receives the request's paging data and the cancellation token.
        var resp = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
        return new OkObjectResult(resp);
    }

    /// <summary>
    ///     Finds one user time zone.
    /// </summary>
    /// <param name="id">Id of the user time zone.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Found user time zone.</returns>
    [RequiresAccessToAnyPartition(Permissions.QueryUserTimeZones)]
    [HttpGet("/api/UserTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<UserTimeZone>>> FindUserTimeZone([FromRoute] int id, CancellationToken ct = default)
    {
        var db     = await GetDb();
        var session = await GetAdminSession();
        // TimeSpans are included so the returned zone carries its spans; the lookup uses the same
        // permission and soft-delete filters as the listing, so a zone that exists but is filtered
        // out also ends in 404.
        var timeZone = await db.UserTimeZones.Include(e => e.TimeSpans)
                               .FilterActorByPermission(session, Permissions.QueryUserTimeZones)
                               .FilterSoftDeleted()
                               .FirstOrDefaultAsync(a => a.Id == id, ct);

        if (timeZone is null)
            return ReturnNotFoundError(nameof(id), id);
        return new OkObjectResult(new GenericFindResponse<UserTimeZone>(timeZone));
    }

    /// <summary>
    ///     Add user time zones.
    /// </summary>
    /// <param name="request">New user time zone information.</param>
    /// <returns>Ids of the added user time zones.</returns>
    [RequiresAccessToAnyPartition(Permissions.Add_User_TimeZones)]
    [HttpPost("/api/UserTimeZones")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddUserTimeZone request)
    {
        // Model-state errors from binding AddUserTimeZone end the request before the database is
        // opened.
        if (!ValidateModelState(out var actionResult))
            return actionResult;

        var db     = await GetDb();
        var session = await GetAdminSession();

        // A missing or empty partition list is a validation error, since the loop below would
        // otherwise change nothing and return an empty Ids list.
        if (request.PartitionIds is null || request.PartitionIds.Count() == 0)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));

        // If the partition selection fails for Add_User_TimeZones, the whole PartitionIds value is
        // reported as not found.
        if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_User_TimeZones))
            return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

        var addedZones = new List<UserTimeZone>();

        // Partitions are handled in turn; a failure in a later partition returns before
        // SaveChangesAsync, so changes staged for earlier partitions are not saved.
        foreach (var partId in request.PartitionIds)
        {
            // If there's a name conflict
            if (await db.UserTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { "Name" }));

            // No new row is inserted: the first row in this partition whose DeletedOn is set is
            // taken and reused, with its old spans loaded so they can be removed.
            UserTimeZone? record = await db.UserTimeZones.Include(nameof(UserTimeZone.TimeSpans))
                                           .Where(a => a.DeletedOn != null && a.PartitionId == partId)
                                           .FirstOrDefaultAsync();
            // With no soft-deleted row in the partition there is nothing to reuse, so the add
            // fails with UserTimeZoneNotFound.
            if (record is null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.UserTimeZoneNotFound));

            // ToList snapshots the spans so removing them from the DbSet does not change the
            // collection being walked; Remove marks each old span row for deletion.
            foreach (var existingTs in record.TimeSpans.ToList())
            {
                db.UserTimeSpans.Remove(existingTs);
            }

            // Clearing the navigation collection as well keeps the in-memory record from listing
            // the removed spans next to the new ones.
            record.TimeSpans.Clear();

            foreach (var tempTs in request.TimeSpans)
            {
                record.TimeSpans.Add(new(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));
            }
            // Setting DeletedOn to null brings the reused row back among the non-deleted rows that
            // the name checks and FilterSoftDeleted work on.
            record.DeletedOn   = null;
            record.Name        = request.Name;
            record.Description = request.Description;

            addedZones.Add(record);
            _adminActivityFactory.Create(db, record, ActivityType.Added);
        }

        // One save writes all reused rows, their replaced spans and anything the activity calls
        // staged on db.
        await db.SaveChangesAsync();

        // InclusivePartitionAdd runs after the save, once per reused record, with that record's
        // own PartitionId.
        foreach (var record in addedZones)
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_User_TimeZones, record.PartitionId, record);

        // The Ids follow the order of PartitionIds, one per partition, e.g. partitions [2, 5] give
        // the Id of the row reused in partition 2 and then the one in partition 5.
        return new OkObjectResult(new GenericMultiAddResponse { Ids = addedZones.Select(e => e.Id) });
    }

    /// <summary>
    ///     Updates a user time zone.
    /// </summary>
    /// <param name="id">User time zone id.</param>
    /// <param name="request">Patch information.</param>
    /// <returns>Update response.</returns>
    [RequiresAccessToAnyPartition(Permissions.UpdateUserTimeZone)]
    [HttpPut("/api/UserTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateUserTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        MainDatabaseContext db     = await GetDb();
        var              session = await GetAdminSession();

        // Only a zone the session may update and that the soft-delete filter keeps is found;
        // anything else is a 404.
        UserTimeZone? result = await db.UserTimeZones.FilterActorByPermission(session, Permissions.UpdateUserTimeZone)
                                      .FilterSoftDeleted()
                                      .Where(e => e.Id == id)
                                      .FirstOrDefaultAsync();
        if (result is null)
            return ReturnNotFoundError(nameof(id), id);

        // A zone with CustomerIdentifier 0 is refused here as reserved; its name goes into the
        // UserTimeZoneReserved message and nothing is changed.
        if (result.CustomerIdentifier == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.UserTimeZoneReserved, result.Name),
                                                                             new[]
                                                                             {
                                                                                 nameof(UserTimeZone.Id)
                                                                             }));
        }

        // Bind copies request.Properties onto the tracked entity, and a change to Name is
        // additionally checked by ValidateUniqueName against the database.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                                           ModelBinder.ModelBinderCustomCheck<UserTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

        // Validate runs on the already changed entity; returning here skips SaveChangesAsync, so
        // the bound values are not saved.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        // Create is called before SaveChangesAsync, so anything it stages on db goes out in the
        // same save as the zone.
        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        // Changes is the count SaveChangesAsync reports, which covers every entry written in this
        // save, not only the zone row.
        int changeCount = await db.SaveChangesAsync();
        return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
    }

    /// <summary>
    ///     Updates the time spans of a user time zone.
    /// </summary>
    /// <param name="id">User time zone id.</param>
    /// <param name="request">Patch information.</param>
    /// <returns>Update response.</returns>
    [RequiresAccessToAnyPartition(Permissions.UpdateUserTimeZone)]
    [HttpPut("/api/UserTimeZones/{Id}/TimeSpans")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateUserTimeSpans([FromRoute] int id, [FromBody] UpdateUserTimeSpans request)
    {
        MainDatabaseContext db     = await GetDb();
        var              session = await GetAdminSession();

        // TimeSpans must be included: without them the removal loop would see an empty collection
        // and the old span rows would stay next to the new ones.
        UserTimeZone? result = await db.UserTimeZones.Include(e => e.TimeSpans)
                                      .FilterActorByPermission(session, Permissions.UpdateUserTimeZone)
                                      .FilterSoftDeleted()
                                      .Where(e => e.Id == id)
                                      .FirstOrDefaultAsync();

        // Unlike the property update, a missing or filtered-out zone here comes back as a
        // validation error on Id rather than a 404.
        if (result is null)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.UserTimeZoneNotFound, new[]
            {
                nameof(UserTimeZone.Id)
            }));

        if (result.CustomerIdentifier == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.UserTimeZoneReserved, result.Name),
                                                                             new[]
                                                                             {
                                                                                 nameof(UserTimeZone.Id)
                                                                             }));
        }

        // The old spans are removed from the DbSet so their rows are deleted; ToList avoids
        // changing the collection while it is walked.
        foreach (UserTimeSpan existingTs in result.TimeSpans.ToList())
            db.UserTimeSpans.Remove(existingTs);

        result.TimeSpans.Clear();
        // The request's spans replace the old ones in full, so an empty TimeSpans list leaves the
        // zone with no spans.
        foreach (UserTimeSpanRequest tempTs in request.TimeSpans)
            result.TimeSpans.Add(new(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

        // Validation runs after the replacement; a failure returns before the save, so the old
        // span rows are not deleted.
        if (!Validate(result))
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        int changeCount = await db.SaveChangesAsync();
        return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
    }

    /// <summary>
    ///     Deletes a user time zone.
    /// </summary>
    /// <param name="id">User time zone id.</param>
    /// <returns>Delete response.</returns>
    [RequiresAccessToAnyPartition(Permissions.Delete_User_TimeZones)]
    [HttpDelete("/api/UserTimeZones/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
    {
        MainDatabaseContext db     = await GetDb();
        var              session = await GetAdminSession();

        // The delete needs Delete_User_TimeZones through FilterActorByPermission, and a zone that
        // is already soft-deleted is filtered out and gives 404.
        UserTimeZone? result = await db.UserTimeZones.FilterActorByPermission(session, Permissions.Delete_User_TimeZones)
                                      .FilterSoftDeleted()
                                      .FirstOrDefaultAsync(e => e.Id == id);
        if (result is null)
            return ReturnNotFoundError(nameof(id), id);

        if (result.CustomerIdentifier == 0)
        {
            return await ReturnValidationError(id, new ValidationResult(string.Format(Lang.Validation.UserTimeZoneReserved, result.Name),
                                                                        new[]
                                                                        {
                                                                            nameof(UserTimeZone.Id)
                                                                        }));
        }

        // The zone counts as in use when any access privilege group whose DeletedOn is null refers
        // to it from an assigned reader or floor; the floor query runs only if the reader query
        // found nothing, since || stops at the first true.
        if (await db.AccessPrivilegeGroups.SelectMany(apg => apg.ReadersAssigned,
                                                      (apg, apga) => new
                                                      {
                                                          apg,
                                                          apga
                                                      })
                    .Where(h => h.apg.DeletedOn == null && h.apga.UserTimeZoneId == result.Id)
                    .Select(h => h.apg)
                    .AnyAsync() ||
            await db.AccessPrivilegeGroups.SelectMany(apg => apg.FloorsAssigned,
                                                      (apg, apga) => new
                                                      {
                                                          apg,
                                                          apga
                                                      })
                    .Where(h => h.apg.DeletedOn == null && h.apga.UserTimeZoneId == result.Id)
                    .Select(h => h.apg)
                    .AnyAsync())
        {
            return await ReturnValidationError(id, new ValidationResult(Lang.Validation.TimeZoneInUse, new[]
            {
                nameof(UserTimeZone.Id)
            }));
        }

        // DoSoftDelete is used instead of removing the row, so the row stays in the table and Post
        // can later reuse it for the same partition.
        result.DoSoftDelete();

        // The activity entry is created before SaveChangesAsync so it goes out in the same save as
        // the soft delete.
        _adminActivityFactory.Create(db, result, ActivityType.Deleted);
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse(id));
    }

    #region Private

    /// <summary>
    /// Returns Success for a null or non-string value. Otherwise it reports a clash with any other
    /// non-deleted time zone in the record's partition whose name matches ignoring case.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, UserTimeZone record, PropertyInfo property, object value)
    {
        // A value that is not a string, including null, skips the query and yields Success.
        string? newName = value as string;
        if (newName is not null)
        {
            newName = newName.ToLower();
            // Both sides are compared in lower case and the record itself is excluded by Id, so
            // renaming zone 5 from "Night" to "NIGHT" passes, while another zone named "night"
            // with a null DeletedOn in the same partition makes it fail with NameInUse.
            var conflicts = await db.UserTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName)
                                    .AnyAsync();
            if (conflicts)
                return new ValidationResult(Lang.Validation.NameInUse, new[]
                {
                    nameof(UserTimeZone.Name)
                });
        }
        return ValidationResult.Success;
    }

    #endregion
}
