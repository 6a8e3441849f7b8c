/*
 * Serves HTTP endpoints that list, read, create, rename and soft-delete areas within sites, and
 * that read, set and clear anti-passback positions of users in those areas. Each action opens a
 * tenant database context with GetDb and loads the admin session. It then narrows every lookup by
 * the session's permissions through FilterActorByPermission, and in several actions by customer
 * through BindCustomer, before it reads or changes anything. Read actions project entities into
 * view models and hand them to DefaultPagedResponse with default orderings. Writes go through
 * binding, validation, admin activity records and SaveChangesAsync, while position changes are
 * handed to the injected APB manager. Tenant cache entries are removed after a rename or a delete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.APB;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AreasService
{
    /// <summary>
    /// Any of the three listed schemes can authenticate a call, and the feature gate makes every
    /// action unavailable while the vendor flag is off.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.AntiPassback)]
    public class AreasController : SydeRo
    {
        /// <summary>
        /// Records and clears user positions; the controller only finds and authorizes the user,
        /// area or site before calling it.
        /// </summary>
        private readonly IAPBManager _apbManager;
        /// <summary>
        /// Gives the current UTC time for the expiry filter in QueryUsersByArea and for the
        /// timestamp of a manually set position.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Used only by DeleteArea, to remove map objects tied to the area over the raw database
        /// connection.
        /// </summary>
        private readonly IDatabaseOperations _databaseOperations;
        /// <summary>
        /// Used only by UpdateArea, to drop the tenant's cache entry for the renamed area.
        /// </summary>
        private readonly MessageGenerator _messageGenerator;
        /// <summary>
        /// Used only by DeleteArea, to drop the tenant's communication cache entry for the deleted
        /// area number.
        /// </summary>
        private readonly ITenantCacheClient _cacheClient;

        /// <summary>
        /// Most dependencies go to the base class, which supplies GetDb, GetAdminSession,
        /// DefaultPagedResponse, the error helpers and _adminActivityFactory used below.
        /// </summary>
        public AreasController(IMultiTenantConfigurationManager multiTenantConfigurationManager, IDatabaseOperations databaseOperations, IAPBManager apbManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, ITimeProvider timeProvider, IAdminActivityFactory adminActivityFactory, MessageGenerator messageGenerator, IPrivilegeCache privilegeCache, ITenantCacheClient cacheClient) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _apbManager = apbManager;
            _timeProvider = timeProvider;
            _databaseOperations = databaseOperations;
            _messageGenerator = messageGenerator;
            _cacheClient = cacheClient;
        }

        /// <summary>
        /// Two routes share this action; on /api/Areas siteId is null, so areas from every site the
        /// session can view are returned.
        /// </summary>
        [HttpGet("/api/Sites/{siteId}/Areas")]
        [HttpGet("/api/Areas")]
        public async Task<ActionResult<GenericPagedResponse<Area>>> QueryAreas(
            [FromRoute] int? siteId,
            [FromQuery] QueryArea request,
            CancellationToken ct = default)
        {
            // The context is disposed in the finally block, so it is released on the success path
            // and when an exception is thrown.
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                // Areas are reached through their sites, so an area is listed only when its site
                // is not soft-deleted and the session has View on that site; the areas are then
                // filtered for soft deletion as well.
                IQueryable<Area> query = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Sites)
                    .SelectMany(e => e.Areas).FilterSoftDeleted();

                if (siteId.HasValue)
                {
                    query = query.Where(e => e.SiteId == siteId.Value);
                }

                // The partition filter is separate from the site filter, so a request can narrow
                // by both at once.
                if (request.PartitionId.HasValue)
                {
                    query = query.Where(e => e.PartitionId == request.PartitionId.Value);
                }

                // The filter is applied to the Area query before projection, so filter fields
                // refer to Area members.
                query = query.OptionalFilter(request.Filter);

                // The projection is part of the query, so the site name comes through the
                // navigation property without an Include.
                var result = query.Select(e => new AreaResponse
                {
                    Id = e.Id,
                    Name = e.Name,
                    Description = e.Description,
                    AreaNumber = e.AreaNumber,
                    PartitionId = e.PartitionId,
                    Site = e.Site.Name,
                    SiteId = e.SiteId
                });

                // Name ascending is passed as the default ordering for the paged result.
                GenericPagedResponse<AreaResponse> res = await DefaultPagedResponse(result, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(AreaResponse.Name)));
                return new OkObjectResult(res);
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// The caller must hold at least one of View, ConfigurePartition or ModifyAPB in some
        /// partition to reach this action.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.View_Sites)]
        [HttpGet("/api/Areas/Overview")]
        public async Task<ActionResult<GetAreaOverviewResponse>> QueryAreasOverview(
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Sites are loaded with their partition and all their areas, including soft-deleted
            // areas, which are removed in memory below.
            var siteQuery = await db.Sites.Include(e => e.Partition)
                .Include(e => e.Areas)
                .FilterActorByPermission(session, Permissions.View_Sites, Permissions.View_Sites)
                .FilterSoftDeleted()
                .BindCustomer(session.CustomerId)    // Ensure customer customers will never query sites, even shared ones, for other customers.
                .ToListAsync(ct);

            // Group sites into their partitions
            var results = new List<GetAreaOverviewResponse.AreaPartitionDefinition>();
            
            // Groups sites by partition with a linear search over the results built so far. The
            // first site seen for a partition creates that partition's entry, so partitions keep
            // the order in which their sites come back. For example, sites A in p1, B in p2 and C
            // in p1 give p1 with [A, C] and p2 with [B].
            foreach (var site in siteQuery)
            {
                var partition = results.FirstOrDefault(e => e.Id == site.PartitionId);
                if (partition == null)
                {
                    // Reads site.Partition, which is loaded by the Include above.
                    partition = new GetAreaOverviewResponse.AreaPartitionDefinition {Id = site.Partition.Id, Name = site.Partition.Name, Sites = new List<GetAreaOverviewResponse.AreaSiteDefinition>()};
                    results.Add(partition);
                }

                // Lists only non-deleted areas numbered 1 to 254, sorted by name within each site;
                // area number 0, which DeleteArea refuses to delete, and numbers of 255 or more
                // are left out.
                partition.Sites.Add(new GetAreaOverviewResponse.AreaSiteDefinition {
                    Id = site.Id,
                    Name = site.Name,
                    Areas = site.Areas
                        .Where(c => !c.DeletedOn.HasValue && c.AreaNumber > 0 && c.AreaNumber < 255)
                        .OrderBy(c => c.Name)
                        .Select(c => new GetAreaOverviewResponse.AreaOverviewDefinition { AreaNumber = c.AreaNumber, Id = c.Id, Name = c.Name }).ToList()
                });
            }

            return new OkObjectResult(new GetAreaOverviewResponse {Results = results});
        }

        /// <summary>
        /// Updates an area with the value of a property
        /// </summary>
        /// <param name="id">The area to be updated.</param>
        /// <param name="siteId">The id of the site for the area to be updated</param>
        /// <param name="request">The request containing the property to be updated.</param>
        /// <returns></returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Site_AntiPassback)]
        [HttpPut("/api/Sites/{siteId}/Areas/{id}")]
        [ProducesResponseType(statusCode: 200)]
        [ProducesResponseType(statusCode: 400, type: typeof(BaseResponse))]
        [ProducesResponseType(statusCode: 404, type: typeof(BaseResponse))]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateArea(
	        [FromRoute] int id, [FromRoute] int siteId, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The area is found through sites the session may Change and must match both id and
            // siteId, so an existing area id paired with the wrong site returns 404.
            var result =
                await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_Site_AntiPassback).SelectMany(e => e.Areas).FilterSoftDeleted()
                    .Where(a => a.Id == id && a.SiteId == siteId).FirstOrDefaultAsync();
            if (result == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Bind writes request.Properties onto the tracked area, and the custom check runs
            // ValidateUniqueName when Name is among the bound properties.
            await result.Bind(request.Properties, db, ModelBinder.ModelBinderCustomCheck<Area, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));
            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            // A failed validation returns before SaveChangesAsync, so none of the bound values are
            // persisted.
            if (!Validate(result))
            {
	            return await ReturnValidationError(request, LastValidationResults.ToArray());
            }

            int changeCount = await db.SaveChangesAsync();
            // The tenant-scoped key is "Area::" followed by the id, for example "Area::12", and it
            // is cleared only after the save succeeds.
            _messageGenerator.ClearCacheEntry(session.TenantId, "Area::" + result.Id.ToString());
            return new OkObjectResult(new GenericUpdateResponse{ Changes = changeCount, Id = id});
        }

        /// <summary>
        /// Compares names case-insensitively by lowering both sides. For example, renaming area 7
        /// to "Lobby" conflicts with a non-deleted "lobby" in the same site, but not with area 7's
        /// own row, deleted areas or areas in other sites. Values that are not strings pass
        /// unchecked.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, Area record, PropertyInfo property, object value)
        {
            if (value is string newName)
            {
                newName = newName.ToLower();
                bool conflicts = await db.Areas.Where(a => a.SiteId == record.SiteId && a.DeletedOn == null && a.Id != record.Id && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                {
                    return new ValidationResult(Validation.NameInUse, new []{nameof(Area.Name)});
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Finds an area
        /// </summary>
        /// <param name="id">The area to be finded.</param>
        /// <param name="siteId">The id of the site for the area to be found</param>
        /// <returns></returns>
        [RequiresAccessToAnyPartition(Permissions.View_Sites)]
        [HttpGet("/api/Sites/{siteId}/Areas/{id}")]
        [ProducesResponseType(statusCode: 200)]
        [ProducesResponseType(statusCode: 404, type: typeof(BaseResponse))]
        public async Task<ActionResult<GenericFindResponse<Area>>> FindArea([FromRoute] int id, [FromRoute] int siteId)
        {
            using var db = await GetDb();
	        var session = await GetAdminSession();
            // This is the same site-scoped lookup as UpdateArea, but it needs View instead of
            // Change and returns the whole Area entity.
            Area area = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Sites).SelectMany(e => e.Areas).FilterSoftDeleted()
                .Where(a => a.Id == id && a.SiteId == siteId).FirstOrDefaultAsync();
            if (area == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }
            return new OkObjectResult(new GenericFindResponse<Area>(area));
        }

        [HttpGet("/api/Users/{userId}/Areas")]
        [ProducesResponseType(statusCode: 200)]
        [ProducesResponseType(statusCode: 404, type: typeof(BaseResponse))]
        public async Task<ActionResult<GenericPagedResponse<APBUserPositionViewModel>>> QueryUserAreas([FromRoute] int userId, [FromQuery] GenericPagedRequest<APBUserPositionViewModel> request,
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The user must belong to a non-deleted partition in which the session holds ModifyAPB
            // or the listed view permissions; otherwise the action returns 404 before any
            // positions are read.
            var user = await db.Partitions.FilterSoftDeleted().SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_AntiPassback, Permissions.View_Sites).Where(e => e.UserId == userId).Select(e => e.User).FirstOrDefaultAsync(ct);
	        if (user == null)
			{
				return ReturnNotFoundError(nameof(userId), userId);
			}

			// Positions come from the customer's sites that the session can view. No expiry filter
			// is applied here, so expired positions are listed alongside current ones.
			var baseQuery = db.Sites.BindCustomer(session.CustomerId).FilterActorByPermission(session, Permissions.View_Sites, Permissions.View_Sites).SelectMany(a => a.APBUserPositions).Where(a => a.UserId == userId);
			IQueryable<APBUserPositionViewModel> query = baseQuery
		        .Select(a => new APBUserPositionViewModel
			        {
			            AreaId = a.AreaId,
						AreaName = a.Area.Name,
		                AreaNumber = a.Area.AreaNumber,
			            SiteId = a.SiteId,
			            SiteName = a.Site.Name,
				        UserFirstName = a.User.FirstName,
			            UserId = a.User.Id,
			            UserLastName = a.User.LastName,
			            UpdatedOn = a.UpdatedOn,
			            ExpiresOn = a.ExpiresOn
			        });

			// Results are ordered by site name, then area name, then first name and last name,
			// unless the request orders them otherwise.
			GenericPagedResponse<APBUserPositionViewModel> res = await DefaultPagedResponse(query, request, ct,
				new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.SiteName)),
				new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.AreaName)),
				new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.UserFirstName)),
				new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.UserLastName)));
			return new OkObjectResult(res);
		}

		/// <summary>
		/// Returns the users positioned in the given areas
		/// </summary>
		/// <param name="areaIds">The areaIds to search by.</param>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		[HttpGet("/api/Areas/Users")]
		public async Task<ActionResult<GenericPagedResponse<APBUserPositionViewModel>>> QueryUsersByArea(
	        [FromQuery]List<int> areaIds, [FromQuery] QueryUsersByArea request,
	        CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			// Permission is checked for each position, using the partition of the position's area
			// and the position's user id.
			var baseQuery = db.Sites.BindCustomer(session.CustomerId).SelectMany(a => a.APBUserPositions).FilterActorByPermission(session, e => e.Area.PartitionId, e => e.UserId, Permissions.Manage_Users_AntiPassback, Permissions.View_Sites);
	        // A null or empty areaIds list skips the area filter, so all positions the session may
	        // see are returned.
	        if (areaIds?.Count > 0)
	        {
		        // When area ids are given, positions that have no area never match.
		        baseQuery = baseQuery.Where(e => e.AreaId.HasValue && areaIds.Contains(e.AreaId.Value));
	        }

	        // By default only current positions are returned: those with no expiry, or with an
	        // expiry later than now. Setting Expired includes expired positions too.
	        if (!request.Expired)
	        {
		        baseQuery = baseQuery.Where(a => a.ExpiresOn == null || a.ExpiresOn > _timeProvider.UtcNow());
	        }

			// Positions of soft-deleted users are always excluded, whatever the other filters are.
			IQueryable<APBUserPositionViewModel> query = baseQuery.Where(a => a.User.DeletedOn == null).Select(a => new APBUserPositionViewModel
			{
				AreaId = a.AreaId,
				AreaName = a.Area.Name,
                AreaNumber = a.Area.AreaNumber,
				SiteId = a.SiteId,
				SiteName = a.Site.Name,
				UserFirstName = a.User.FirstName,
				UserId = a.User.Id,
				UserLastName = a.User.LastName,
                UpdatedOn = a.UpdatedOn,
                ExpiresOn = a.ExpiresOn
            });

	        // This filter is applied after projection, so its fields refer to
	        // APBUserPositionViewModel members such as SiteName and UserLastName.
	        if (request.Filter != null)
	        {
		        query = query.OptionalFilter(request.Filter);
			}

			GenericPagedResponse<APBUserPositionViewModel> res = await DefaultPagedResponse(query, request, ct,
				new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.SiteName)),
				new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.AreaName)),
				new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.UserFirstName)),
                new OrderByDefinition(OrderByDirection.Ascending, nameof(APBUserPositionViewModel.UserLastName)));
			return new OkObjectResult(res);
		}

        /// <summary>
		/// Queries all Areas with a matching privilege
		/// </summary>
		/// <param name="permission">The permissions to query for.</param>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		[HttpGet("/api/Sites/{siteId}/Areas/ByPrivilege/{permission}")]
		[HttpGet("/api/Areas/ByPrivilege/{permission}")]
		public async Task<ActionResult<GenericPagedResponse<AreaDefinition>>> QueryAreasByPrivilege([FromRoute] int? siteId, [FromRoute] Permissions? permission, [FromQuery] QueryAreaByPrivilege request,
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The permission from the route is passed with View into the site filter. Only Id,
            // Name and SiteId are projected from the areas found.
            IQueryable<Area> query = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Sites, permission).SelectMany(e => e.Areas).FilterSoftDeleted();
            if (siteId.HasValue)
            {
                query = query.Where(e => e.SiteId == siteId.Value);
            }

            if (request.PartitionId.HasValue)
            {
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);
            }

            query = query.OptionalFilter(request.Filter);

            var result = query.Select(a =>
	            new AreaDefinition()
	            {
		            Id = a.Id,
		            Name = a.Name,
		            SiteId = a.SiteId
	            });

			GenericPagedResponse<AreaDefinition> res = await DefaultPagedResponse(result, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(AreaDefinition.Name)));
			return new OkObjectResult(res);
		}

        /// <summary>
        /// Updates the Within-Area status to add the specified user to the area.
        /// </summary>
        /// <param name="userId">The user id of the user in the area</param>
        /// <param name="areaId">The id of the area</param>
        [RequiresAccessToAnyPartition(Permissions.Manage_Users_AntiPassback)]
        [HttpPost("/api/Users/{userId:int}/SetUserAPB/{areaId:int}")]
        [ProducesResponseType(statusCode: 200)]
        [ProducesResponseType(statusCode: 404, type: typeof(BaseResponse))]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateUserAPBPosition([FromRoute] int userId, [FromRoute] int areaId)
        {
            var db = await GetDb();
			try
            {
				var session = await GetAdminSession();
				// The user must be in a partition of the session's customer where the session
				// holds ModifyAPB, and neither that partition nor the user may be soft-deleted.
				var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_AntiPassback).Select(e => e.User).Where(a => a.Id == userId).FilterSoftDeleted()
                    .FirstOrDefaultAsync();
                if (user == null)
                {
                    return ReturnNotFoundError(nameof(userId), userId);
                }

                // The area needs only View on its site. Site is included because UserIn receives
                // area.Site along with the area.
                var area = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Sites).SelectMany(e => e.Areas).FilterSoftDeleted().Where(a => a.Id == areaId).Include(e => e.Site).FirstOrDefaultAsync();
                if (area == null)
                {
                    return ReturnNotFoundError(nameof(areaId), areaId);
                }

                // Records the user, with the user's cards, as inside the area at the current UTC
                // time. The response carries only the user id and no change count.
                _apbManager.UserIn(session.TenantId, _timeProvider.UtcNow(), user, user.Cards, area.Site, area, 0);
                return new OkObjectResult(new GenericUpdateResponse{Id = userId});
            }
            finally
            {
                // The context is disposed asynchronously, and only when GetDb returned one.
                if (db != null)
                {
                    await db.DisposeAsync();
                }
            }
        }

        /// <summary>
		/// Clears all user states for a user
		/// </summary>
		/// <param name="userId">The user to clear</param>
		/// <param name="siteId">The site to clear</param>
		/// <returns></returns>
		[RequiresAccessToAnyPartition(Permissions.Manage_Users_AntiPassback)]
        [HttpPost("/api/Users/{userId}/ResetAPB")]
		[HttpPost("/api/Users/{userId}/ResetAPB/{siteId}")]
		[ProducesResponseType(statusCode: 200)]
		[ProducesResponseType(statusCode: 404, type: typeof(BaseResponse))]
		public async Task<ActionResult<GenericUpdateResponse>> ResetUsersAPBPositions([FromRoute] int userId, [FromRoute] int? siteId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

            // This is the same user lookup as UpdateUserAPBPosition: the user must be in the
            // customer's partitions, visible under ModifyAPB, and not soft-deleted.
            var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_AntiPassback).Select(e => e.User).Where(a => a.Id == userId).FilterSoftDeleted().FirstOrDefaultAsync();
			if (user == null)
			{
				return ReturnNotFoundError(nameof(userId), userId);
			}

			// Do not need access to site in order to be able to reset users in it
			int changes = await _apbManager.ClearUserStatesByUser(session.TenantId, user.Id, siteId);
			// Changes is the count returned by the manager. On the shorter route siteId is null,
			// and that null is passed to the manager as it is.
			return new OkObjectResult(new GenericUpdateResponse{Id = userId, Changes = changes});
		}

        /// <summary>
		/// Clears all user states for a site
		/// </summary>
		/// <param name="siteId">The site to clear</param>
		/// <returns></returns>
		[RequiresAccessToAnyPartition(Permissions.Manage_Site_AntiPassback)]
        [HttpPost("/api/Sites/{siteId}/ResetAPB")]
		[ProducesResponseType(statusCode: 200)]
		[ProducesResponseType(statusCode: 404, type: typeof(BaseResponse))]
		public async Task<ActionResult<ResetSitesAPBResponse>> ResetSiteAPBPositions([FromRoute] int siteId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			// Requires Run permission on a non-deleted site of the session's customer, unlike the
			// per-user reset, which requires ModifyAPB.
			var site = await db.Sites.BindCustomer(session.CustomerId).FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_Site_AntiPassback).FilterSoftDeleted().Where(a => a.Id == siteId).FirstOrDefaultAsync();
			if (site == null)
			{
				return ReturnNotFoundError(nameof(siteId), siteId);
			}

			// Changes reports the manager's count of cleared states for the site.
			int changes = await _apbManager.ClearUserStatesBySite(session.TenantId, site.Id);
			return new OkObjectResult(new GenericUpdateResponse{Id = siteId, Changes = changes});
        }

		/// <summary>
		/// Performs addition
		/// </summary>
		/// <param name="siteId">The site to add to.</param>
		/// <param name="request">The request</param>
		/// <returns></returns>
		[RequiresAccessToAnyPartition(Permissions.Manage_Site_AntiPassback)]
		[HttpPost("/api/Sites/{siteId}/Areas")]
		[ProducesResponseType(statusCode: 200)]
		[ProducesResponseType(statusCode: 400, type: typeof(BaseResponse))]
		[ProducesResponseType(statusCode: 404, type: typeof(BaseResponse))]
		public async Task<ActionResult<GenericAddResponse>> AddArea([FromRoute] int siteId, [FromBody] AddArea request)
		{
			// The model state is checked before a database context is opened, so invalid bodies
			// never reach the database.
			if (!ValidateModelState(out ActionResult modelStateResult))
			{
				return modelStateResult;
			}
			using var db = await GetDb();
			var session = await GetAdminSession();

			// Check for conflicting names for areas on the same site.
			if (await db.Areas.FilterSoftDeleted().AnyAsync(a => a.Name.ToLower() == request.Name.ToLower() && a.SiteId == siteId))
			{
				// The name conflict check is case-insensitive among the site's non-deleted areas
				// and runs before the site lookup and its Change check below.
				return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new []{nameof(Area.Name)}));
			}

			// The site must allow Change and must not be soft-deleted; otherwise the action
			// returns 404 and adds nothing.
			Site site = await db.Sites.FilterActorByPermission(session, Permissions.Manage_Site_AntiPassback).FilterSoftDeleted().FirstOrDefaultAsync(p => p.Id == siteId);
			if (site == null)
			{
				return ReturnNotFoundError(nameof(siteId), siteId);
			}

			// When every number from 1 to 253 is taken, the action returns an AreaMaxCount
			// validation error on SiteId instead of adding the area.
			int? nextAvailableAreaNumber = FindNextAvailableAreaForSite(db, siteId);
			if (!nextAvailableAreaNumber.HasValue)
			{
				return await ReturnValidationError(request, new ValidationResult(Validation.AreaMaxCount, new []{nameof(Area.SiteId)}));
			}

			// The new area takes the site's partition, so partition filters on areas match the
			// partition of the site.
			var area = new Area(request.Name, nextAvailableAreaNumber.Value, request.Description) { PartitionId = site.PartitionId, SiteId = site.Id};
			db.Areas.Add(area);
            // area.Id is read after SaveLinked, so the response depends on that save assigning the
            // new id.
            await _adminActivityFactory.SaveLinked(db, area, ActivityType.Added);
			return new OkObjectResult(new GenericAddResponse {Id = area.Id});
		}

		/// <summary>
		/// Loads the area numbers used by the site's non-deleted areas and returns the lowest free
		/// number from 1 to 253; it never returns 0. For example, used numbers {0, 1, 2, 4} give 3,
		/// and a site using every number from 1 to 253 gives null. Numbers of soft-deleted areas
		/// count as free and can be reused.
		/// </summary>
		private int? FindNextAvailableAreaForSite(MainDatabaseContext db, int siteId)
		{
			// The used numbers are loaded into a list, so each Contains check is a linear scan in
			// memory.
			var usedAreaNumbers = (db.Areas.Where(a => a.SiteId == siteId && a.DeletedOn == null).Select(a => a.AreaNumber)).Distinct().ToList();
			for (int i = 1; i < 254; i++)
			{
				if (!usedAreaNumbers.Contains(i))
				{
					return i;
				}
			}
			return null;
		}

		/// <summary>
		/// Performs removal
		/// </summary>
		/// <param name="siteId">The site to remove from.</param>
		/// <param name="id">The area to remove.</param>
		/// <returns></returns>
		[RequiresAccessToAnyPartition(Permissions.Manage_Site_AntiPassback)]
		[HttpDelete("/api/Sites/{siteId}/Areas/{id}")]
		public async Task<ActionResult<GenericDeleteResponse>> DeleteArea([FromRoute] int siteId, [FromRoute] int id)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			// This is the same site-scoped lookup as UpdateArea and also needs Change permission
			// on the site.
			var area = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_Site_AntiPassback).SelectMany(e => e.Areas).FilterSoftDeleted().Where(a => a.Id == id && a.SiteId == siteId).FirstOrDefaultAsync();
			if (area == null)
			{
				// Returns a plain NotFound carrying the id, not the ReturnNotFoundError helper
				// used by the other actions.
				return NotFound(id);
			}

			// Area number 0 can never be deleted; the request gets a validation error instead.
			if (area.AreaNumber == 0)
			{
				return await ReturnValidationError(id, new ValidationResult(Validation.AreaCannotDeleteDefault, new[] { nameof(GenericDeleteResponse.Id) }));
			}

			// Deletion is refused while any non-deleted door on a non-deleted panel uses the area
			// as its inside or outside area; the first such door's name goes into the error
			// message.
			var inUseOn = await db.AllDoors.OfType<Door>().Where(a => a.DeletedOn == null && a.ParentPanel.DeletedOn == null).Where(a => a.InsideAreaId == area.Id || a.OutsideAreaId == area.Id).FirstOrDefaultAsync();
			if (inUseOn != null)
			{
				return await ReturnValidationError(id, new ValidationResult(string.Format(Validation.AreaInUse, inUseOn.Name), new[] { nameof(GenericDeleteResponse.Id) }));
			}

			// Do soft-delete
			area.DoSoftDelete();
			// Map objects are deleted straight over the connection before SaveChangesAsync stores
			// the soft delete and the activity record.
			await _databaseOperations.DeleteMapObjectsByArea(db.Database.GetDbConnection(), area.Id);
			// The key joins site and area parts directly; for example, site 3 with area number 5
			// gives "Comm::Site::3Area::5".
			_cacheClient.Remove(session.TenantId, "Comm::Site::" + area.SiteId.ToString() + "Area::" + area.AreaNumber.ToString());
			_adminActivityFactory.Create(db, area, ActivityType.Deleted);
			await db.SaveChangesAsync();
			return new OkObjectResult(new GenericDeleteResponse(area.Id));
		}
	}
}
