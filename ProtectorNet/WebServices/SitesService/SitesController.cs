/*
 * Serves the site endpoints. Each action opens a tenant database context with GetDb and reads the
 * administrator session with GetAdminSession. It then narrows the Sites set by that session's
 * permission and by soft deletion before reading or changing anything, so a site the caller may
 * not reach answers 404. Reads are paged through DefaultPagedResponse with Name ascending passed
 * as the default order. Writes end in a save, so an early return for a not-found or validation
 * error leaves the database unchanged. Card mappings belong to a site and are ordered by a
 * SortOrder that starts at 1 and is counted separately for each MappingFlag.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.SitesService;

/// <summary>
/// Any of the three schemes may authenticate a caller; rights are then checked by the
/// RequiresAccessToAnyPartition attributes where present and, in every action, by the permission
/// filter on the query.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class SitesController : SydeRo
{
    /// <summary>
    /// Used only by DeleteSite, to drop the deleted site's cached entry for the tenant.
    /// </summary>
    private readonly ITenantCacheClient _cacheClient;
    /// <summary>
    /// Used only by UpdateSite, to queue a site whose time zone changed.
    /// </summary>
    private readonly IKabaEventServer _kabaEventServer;

    public SitesController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        ITenantCacheClient cacheClient,
        IKabaEventServer kabaEventServer)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _cacheClient = cacheClient;
        _kabaEventServer = kabaEventServer;
    }

    /// <summary>
    ///     Search and filter <see cref="Site" />
    /// </summary>
    /// <param name="partitionId">Optional, filter by partition</param>
    /// <param name="request">Parameters for filtering, pagination and sorting</param>
    [RequiresAccessToAnyPartition(Permissions.View_Sites)]
    [HttpGet("/api/Sites")]
    [HttpGet("/api/Partitions/{partitionId}/Sites")]
    public async Task<ActionResult<GenericPagedResponse<Site>>> QuerySites(
        [FromRoute] int? partitionId, [FromQuery] QuerySite request,
        CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Permission and soft-delete filters come first, so the optional client filter and the
        // partition narrowing can only shrink the set the administrator may view.
        var query = db.Sites
            .FilterActorByPermission(session, Permissions.View_Sites)
            .FilterSoftDeleted()
            .OptionalFilter(request.Filter);

        // A partition in the route wins, and the query-string PartitionId is used only when the
        // route has none; /api/Partitions/5/Sites?PartitionId=3 filters to partition 5, while
        // /api/Sites?PartitionId=3 filters to 3.
        partitionId ??= request.PartitionId;
        if (partitionId.HasValue)
        {
            query = query.Where(a => a.PartitionId == partitionId.Value);
        }

        var response = await DefaultPagedResponse(query, request, ct,
            new OrderByDefinition(OrderByDirection.Ascending, nameof(Site.Name)));
        return Ok(response);
    }

    /// <summary>
    ///     Search and filter <see cref="Site" />, with a given permission.
    /// </summary>
    /// <remarks>
    ///     Unlike <see cref="QuerySites" />, this requires a single permission which is used to decide which dependent
    ///     entities are filtered, while filtering by <see cref="Permissions.View_Sites" />.
    /// </remarks>
    /// <param name="partitionId">Optional, filter by partition</param>
    /// <param name="permission">Optional, permission to use</param>
    /// <param name="request">Parameters for filtering, pagination and sorting</param>
    [HttpGet("/api/Sites/ByPrivilege/{permission}")]
    [HttpGet("/api/Partitions/{partitionId}/Sites/ByPrivilege/{permission}")]
    public async Task<ActionResult<GenericPagedResponse<SiteDefinition>>> QuerySitesByPrivilege(
        [FromRoute] int? partitionId, [FromRoute] Permissions? permission,
        [FromQuery] GenericPagedRequest<SiteDefinition> request,
        CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // If the PermissionResult constructor throws InvalidOperationException, perm stays null;
        // the sites are still listed, but each carries null Panels instead of a panel list.
        PermissionResult? perm = null;
        try
        {
            perm = new PermissionResult(session, Permissions.View_Sites, permission);
        }
        catch (InvalidOperationException) { }

        // Sites are filtered by View with the requested permission passed along, then projected to
        // SiteDefinition, so only Id, Name, Description, PartitionId and panel IDs are returned.
        var query = (from a in db.Sites.FilterActorByPermission(session, Permissions.View_Sites, permission).FilterSoftDeleted()
            select new SiteDefinition
            {
                Id = a.Id,
                Name = a.Name,
                Description = a.Description,
                Panels = perm == null ? null :
                    a.Panels
                        .Where(e => e.DeletedOn == null && ((
                            perm.GlobalAllow && !perm.PartitionDeny.Contains(a.PartitionId) && !perm.ActorDeny.Contains(e.Id))
                            || (!perm.GlobalAllow && (perm.PartitionAllow.Contains(a.PartitionId) && !perm.ActorDeny.Contains(e.Id))
                            || !perm.PartitionDeny.Contains(a.PartitionId) && perm.ActorAllow.Contains(e.Id))))
                        .Select(b => b.Id),
                PartitionId = a.PartitionId,
            }).OptionalFilter(request.Filter);

        // Unlike QuerySites, only the route segment narrows by partition here.
        if (partitionId.HasValue)
        {
            query = query.Where(a => a.PartitionId == partitionId.Value);
        }

        var response = await DefaultPagedResponse(query, request, ct,
            new OrderByDefinition(OrderByDirection.Ascending, nameof(Site.Name)));
        return Ok(response);
    }

    /// <summary>
    ///     Get a <see cref="Site" />
    /// </summary>
    /// <param name="id">Identifier of <see cref="Site" /></param>
    [HttpGet("/api/Sites/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [RequiresAccessToAnyPartition(Permissions.View_Sites)]
    public async Task<ActionResult<GenericFindResponse<Site>>> FindSite(
        [FromRoute] int id, CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var result = await db.Sites
            .Include(e => e.CardMapping)
            .Include(e => e.CustomCardFormat)
            .FilterActorByPermission(session, Permissions.View_Sites)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync(ct);

        if (result == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // Include returns the mappings in no set order, so they are sorted by SortOrder before the
        // response, giving clients the order that SortCardMapping maintains.
        result.CardMapping = result.CardMapping.OrderBy(e => e.SortOrder).ToList();

        return Ok(new GenericFindResponse<Site>(result));
    }

    /// <summary>
    ///     Update or add a <see cref="SiteCustomCardFormat"/>
    /// </summary>
    [HttpPost("/api/Sites/{id}/CustomCardFormat")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateCustomCardFormat(
        [FromRoute] int id, [FromBody] SiteCustomCardFormat request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Edit permission on the site is required. CustomCardFormat is included so an existing
        // format is found and updated in place rather than a second one being added.
        var result = await db.Sites
            .FilterActorByPermission(session, Permissions.Edit_Sites)
            .FilterSoftDeleted()
            .Include(e => e.CustomCardFormat)
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();

        if (result == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        var cardFormat = result.CustomCardFormat;
        // With no format yet, a new one is built from the request and attached to the site, so
        // SaveChangesAsync inserts it.
        if (cardFormat == null)
        {
            cardFormat = new CustomCardFormat()
            {
                NumOfBits = request.NumOfBits,
                FixedSiteCode = request.FixedSiteCode,
                SiteCodeStart = request.SiteCodeStart,
                SiteCodeLength = request.SiteCodeLength,
                CardNumberStart = request.CardNumberStart,
                CardNumberLength = request.CardNumberLength,
                SiteId = result.Id
            };
            result.CustomCardFormat = cardFormat;
        }
        else
        {
            // Every field is overwritten from the request, so fields the request leaves at their
            // defaults replace the stored values.
            cardFormat.NumOfBits = request.NumOfBits;
            cardFormat.FixedSiteCode = request.FixedSiteCode;
            cardFormat.SiteCodeStart = request.SiteCodeStart;
            cardFormat.SiteCodeLength = request.SiteCodeLength;
            cardFormat.CardNumberStart = request.CardNumberStart;
            cardFormat.CardNumberLength = request.CardNumberLength;
        }

        await db.SaveChangesAsync();

        // The response is built after SaveChangesAsync, so for a newly inserted format it carries
        // the key the save produced.
        return new GenericUpdateResponse
        {
            Id = cardFormat.Id
        };
    }

    /// <summary>
    ///     Add a new <see cref="CardMapping"/>
    /// </summary>
    [HttpPost("/api/Sites/{id}/CardMapping")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericAddResponse>> AddSiteCardMapping(
        [FromRoute] int id, [FromBody] SiteCardMapping request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // The site is checked first, so an unknown or non-editable site answers 404 before the
        // request body is validated.
        var result = await db.Sites
            .FilterActorByPermission(session, Permissions.Edit_Sites)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();

        if (result == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // Validate returns null when the mapping request is valid; otherwise its result becomes a
        // validation error response and nothing is added.
        var validation = request.Validate();
        if (validation != null)
        {
            return await ReturnValidationError(request, validation);
        }

        // Finds the highest SortOrder among this site's mappings with the same MappingFlag, since
        // each flag keeps its own sequence.
        var nextSort = await db.Sites.Where(e => e.Id == id)
            .SelectMany(e => e.CardMapping)
            .Where(e => e.MappingFlag == request.MappingFlag)
            .OrderByDescending(e => e.SortOrder)
            .FirstOrDefaultAsync();

        // Missing numeric fields are stored as 0, while SiteCodeOut is copied as is. SortOrder is
        // one past the highest in the flag group: existing 1, 2, 3 gives 4, an empty group starts
        // at 1, and after a delete leaves 1 and 3 the next is 4.
        var mapping = new CardMapping()
        {
            MappingFlag = request.MappingFlag,
            NumOfBits = request.NumOfBits ?? 0,
            SiteCodeIn = request.SiteCodeIn ?? 0,
            SiteCodeOut = request.SiteCodeOut,
            CardNumberIn = request.CardNumberIn ?? 0,
            CardNumberOut = request.CardNumberOut ?? 0,
            SiteId = result.Id,
            SortOrder = nextSort == null ? 1 : nextSort.SortOrder + 1
        };

        // Adding through the tracked site's collection links the mapping to the site, so the save
        // inserts it and its Id can be returned.
        result.CardMapping.Add(mapping);

        await db.SaveChangesAsync();

        return new GenericAddResponse
        {
            Id = mapping.Id
        };
    }

    /// <summary>
    ///     Changes the sort order of a <see cref="CardMapping"/>
    /// </summary>
    [HttpPost("/api/Sites/{siteId}/CardMapping/Sort")]
    public async Task<IActionResult> SortCardMapping(
        [FromRoute] int siteId, [FromBody] CardMappingSortRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // The mapping must belong to the given site and the site must be editable; a mapping ID
        // from another site answers 404.
        var result = await db.Sites
            .FilterActorByPermission(session, Permissions.Edit_Sites)
            .FilterSoftDeleted()
            .Where(e => e.Id == siteId)
            .SelectMany(e => e.CardMapping)
            .Where(e => e.Id == request.Id)
            .FirstOrDefaultAsync();

        if (result == null)
        {
            return ReturnNotFoundError(nameof(request.Id), request.Id);
        }

        // The moved mapping takes its new position in memory only. The database still holds its
        // old SortOrder, which the range query below relies on to find the mappings in between.
        var originalIndex = result.SortOrder;
        result.SortOrder = request.Index;
        // Setting the state to Modified marks every property of the entity as changed, so the
        // whole row is written on save.
        db.Entry(result).State = EntityState.Modified;

        // upDirection means moving to a lower SortOrder. Only mappings of the same flag between
        // the old and new positions, inclusive, shift by one; when both positions are equal, the
        // range holds only the moved mapping and nothing else changes.
        var upDirection = originalIndex > request.Index;
        var minSort = Math.Min(originalIndex, request.Index);
        var maxSort = Math.Max(originalIndex, request.Index);

        // Rows are selected by their stored SortOrder, so the moved mapping comes back by its old
        // value as the same tracked instance, keeping its new value in memory, and the loop skips
        // it.
        var affectedMappings = await db.Sites
            .FilterSoftDeleted()
            .Where(e => e.Id == siteId)
            .SelectMany(e => e.CardMapping)
            .Where(e => e.SortOrder >= minSort && e.SortOrder <= maxSort && e.MappingFlag == result.MappingFlag)
            .OrderBy(e => e.SortOrder)
            .ToListAsync();

        // To move 4 to 2 among 1 to 5, the range is 2 to 4: the mapping at 2 equals the target
        // and, moving up, becomes 3, and the one at 3 becomes 4. To move 2 to 4, the mapping at 3
        // is at or below the target and becomes 2, and the one at 4 equals the target and, moving
        // down, becomes 3.
        foreach (var mapping in affectedMappings)
        {
            if (mapping == result)
            {
                continue;
            }

            if (request.Index == mapping.SortOrder)
            {
                mapping.SortOrder += upDirection ? 1 : -1;
            }
            else if (request.Index >= mapping.SortOrder)
            {
                mapping.SortOrder--;
            }
            else mapping.SortOrder++;

            db.Entry(mapping).State = EntityState.Modified;
        }

        // The moved mapping and all shifted ones are written in a single SaveChangesAsync call.
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse
        {
            Id = result.Id
        });
    }

    /// <summary>
    ///     Update a <see cref="Site" />
    /// </summary>
    /// <param name="id">Identifier of <see cref="Site" /></param>
    /// <param name="request">Properties to update</param>
    [RequiresAccessToAnyPartition(Permissions.Edit_Sites)]
    [HttpPut("/api/Sites/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateSite(
        [FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var result = await db.Sites.FilterActorByPermission(session, Permissions.Edit_Sites).FilterSoftDeleted()
            .Where(e => e.Id == id).FirstOrDefaultAsync();

        if (result == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // The old time zone is captured before binding, because binding writes the new values into
        // the tracked site and the old value would be lost.
        var previousTimeZone = result.TimeZone;
        // Only the properties named in request.Properties are bound. A change to Name also runs
        // ValidateUniqueName against the database.
        await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
            ModelBinderCustomCheck<Site, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

        // The activity is created before validation; when validation fails the method returns
        // without saving, so neither the edit nor the activity is stored.
        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        if (!Validate(result))
        {
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        var changeCount = await db.SaveChangesAsync();
        // The Kaba event server is notified only after the save, and only when the bound time zone
        // differs from the one read before binding.
        if(result.TimeZone != previousTimeZone) _kabaEventServer.QueueSiteTimeZone(session.TenantId, result.Id);

        return Ok(new GenericUpdateResponse { Changes = changeCount, Id = id });
    }

    /// <summary>
    ///     Update a <see cref="CardMapping"/>
    /// </summary>
    /// <param name="siteId">Identifier of <see cref="Site" /></param>
    /// <param name="id">Identifier of <see cref="CardMapping" /></param>
    /// <param name="request">Properties to update</param>
    [HttpPut("/api/Sites/{siteId}/CardMapping/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateSiteCardMapping(
        [FromRoute] int siteId, [FromRoute] int id, [FromBody] SiteCardMapping request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var result = await db.Sites
            .FilterActorByPermission(session, Permissions.Edit_Sites)
            .FilterSoftDeleted()
            .Where(e => e.Id == siteId)
            .SelectMany(e => e.CardMapping)
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();

        if (result == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        var validation = request.Validate();
        if (validation != null)
        {
            return await ReturnValidationError(request, validation);
        }

        // The mapping fields are replaced wholesale, with missing numeric values stored as 0.
        // SortOrder and SiteId are not touched, so position changes go through SortCardMapping.
        result.MappingFlag = request.MappingFlag;
        result.NumOfBits = request.NumOfBits ?? 0;
        result.SiteCodeIn = request.SiteCodeIn ?? 0;
        result.SiteCodeOut = request.SiteCodeOut;
        result.CardNumberIn = request.CardNumberIn ?? 0;
        result.CardNumberOut = request.CardNumberOut ?? 0;

        // A failed check returns before SaveChangesAsync, so the copied values are never stored.
        if (!Validate(result))
        {
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        var changeCount = await db.SaveChangesAsync();

        return Ok(new GenericUpdateResponse { Changes = changeCount, Id = id });
    }

    /// <summary>
    /// Used by the UpdateSite binder for Name. It compares lower-cased names among undeleted sites
    /// of the same partition and customer, excluding the site itself, so renaming "Lobby" to
    /// "lobby" passes but taking "LOBBY" from a sibling site fails. A value that is not a string is
    /// not checked and counts as success.
    /// </summary>
    private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, Site record, PropertyInfo property,
        object value)
    {
        if (value is string newName)
        {
            newName = newName.ToLower();
            var conflicts = await db.Sites.AnyAsync(a =>
                a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Id != record.Id &&
                a.CustomerId == record.CustomerId &&
                a.Name.ToLower() == newName);
            if (conflicts)
            {
                return new ValidationResult(Validation.NameInUse,
                    new[] { nameof(Site.Name) });
            }
        }

        return ValidationResult.Success;
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Sites)]
    [HttpPost("/api/Sites")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    public async Task<ActionResult<GenericAddResponse>> AddSite([FromBody] AddSite request)
    {
        // Model-state errors end the request before any database access.
        if (!ValidateModelState(out var error))
        {
            return error!;
        }

        using var db = await GetDb();

        var session = await GetAdminSession();

        // On add, the name must be unique, case-insensitively, across all undeleted sites of the
        // customer in every partition. ValidateUniqueName on update compares only within the
        // site's partition.
        if (db.Sites
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .Any(a => a.Name.ToLower() == request.Name.ToLower()))
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse,
                new[] { nameof(request.Name) }));
        }

        // The time zone must resolve by its standard name; the request string itself is what the
        // new site stores.
        var checkTimeZone = ProtectorNet.SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
        if (checkTimeZone == null)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.TimeZoneNotFound, new []{nameof(request.TimeZone)}));
        }

        // The target partition must belong to the customer, be undeleted and grant Create to the
        // session; otherwise the call answers 404 for PartitionId.
        var partition = await db.Partitions
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterPartitionByPermission(session, Permissions.Add_Sites)
            .Where(e => e.Id == request.PartitionId).FirstOrDefaultAsync();

        if (partition == null)
        {
            return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);
        }

        var result = new Site(request.Name, request.Description, request.TimeZone)
        {
            Partition = partition,
            CustomerId = session.CustomerId
        };

        // Each new site gets a default area in the same partition, and both are added to the
        // context before SaveLinked runs.
        var defaultArea = new Area(DefaultNames.Area_Name, 0, DefaultNames.Area_Description)
        {
            Partition = result.Partition,
            Site = result
        };

        db.Areas.Add(defaultArea);
        db.Sites.Add(result);

        await _adminActivityFactory.SaveLinked(db, result, ActivityType.Added);

        await InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache, Permissions.Add_Sites, result.PartitionId, result);

        return Ok(new GenericAddResponse
        {
            Id = result.Id
        });
    }

    /// <summary>
    ///     Delete an existing <see cref="Site" />
    /// </summary>
    /// <remarks>
    ///     Operation will fail if a <see cref="Panel" /> exists for the <see cref="Site" />
    /// </remarks>
    /// <param name="id">Identifier of <see cref="Site" />. Used when validating error.</param>
    [RequiresAccessToAnyPartition(Permissions.Delete_Sites)]
    [HttpDelete("/api/Sites/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 400)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteSite([FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var site = await db.Sites
            .Include(e => e.Panels)
            .Include(e => e.Areas)
            .FilterActorByPermission(session, Permissions.Delete_Sites)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();

        if (site == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // Only undeleted panels block deletion; a site whose panels are all soft deleted can still
        // be removed.
        if (site.Panels.Where(a => !a.DeletedOn.HasValue).Any())
        {
            return await ReturnValidationError(id,
                new ValidationResult(Validation.SiteInUse));
        }

        // Every area loaded for the site is soft deleted with it, including the default area that
        // AddSite creates.
        foreach (var area in site.Areas)
        {
            area.DoSoftDelete();
        }

        site.DoSoftDelete();
        _adminActivityFactory.Create(db, site, ActivityType.Deleted);

        // The cached entry is keyed by "Comm::Site::" plus the site ID, for example
        // "Comm::Site::12", and is removed before the save.
        _cacheClient.Remove(session.TenantId, "Comm::Site::" + site.Id);
        await db.SaveChangesAsync();

        return Ok(new GenericDeleteResponse(id));
    }

    /// <summary>
    ///     Delete an existing <see cref="CardMapping"/>
    /// </summary>
    [HttpDelete("/api/Sites/{siteId}/CardMapping/{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteSiteCardMapping(
        [FromRoute] int siteId, [FromRoute] int id)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var cardMapping = await db.Sites
            .FilterActorByPermission(session, Permissions.Edit_Sites)
            .FilterSoftDeleted()
            .Where(e => e.Id == siteId)
            .SelectMany(e => e.CardMapping)
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();

        if (cardMapping == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // The mapping row is deleted outright rather than soft deleted. The other mappings keep
        // their SortOrder values, leaving a gap such as 1, 3 after deleting 2.
        db.Entry(cardMapping).State = EntityState.Deleted;

        await db.SaveChangesAsync();

        return new GenericDeleteResponse(id);
    }
}
