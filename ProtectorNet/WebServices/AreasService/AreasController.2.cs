/*
 * Exposes HTTP endpoints to list, find, add, update and soft-delete areas within sites, to list
 * users' APB positions by user or by area, and to clear those positions for a user or a site. Each
 * action first gets the tenant database context from GetDb and the admin session from
 * GetAdminSession. It then narrows sites, partitions or users with the session-based permission
 * filters before projecting or changing records. The paged lists keep IQueryable projections and
 * pass them to DefaultPagedResponse with a default ordering. Write actions record admin activity
 * through _adminActivityFactory, and area numbers are allocated per site from 1 upward.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Security.Claims;
using ProtectorNet.ACE.Server;
using ProtectorNet.APB;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.ServiceExtensions;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.DateHelpers;
using System.Linq.Expressions;
using ProtectorNet.AdminActivity;
using ProtectorNet.Notifications;
using Microsoft.Extensions.Options;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet.WebServices.AreasService
{
    /// <summary>
    /// Both the cookie and API-key schemes are accepted, and every action here sits behind the
    /// UserGroupsEnabled feature gate.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(VendorFeatureFlags.UserGroupsEnabled)]
    public class AreasController : SydeRo
    {
        /// <summary>
        /// Used only by the two reset actions, which pass the session's tenant id so the manager
        /// can find the right store.
        /// </summary>
        private readonly IAPBManager _apbManager;
        /// <summary>
        /// Supplies the current UTC time that QueryUsersByArea compares against ExpiresOn.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Used only by DeleteArea, which removes the area's map objects through the raw database
        /// connection.
        /// </summary>
        private readonly IDatabaseOperations _databaseOperations;
        /// <summary>
        /// Used only by UpdateArea, to drop the cached entry keyed by the area's id after a save.
        /// </summary>
        private readonly MessageGenerator _messageGenerator;

        /// <summary>
        /// Five dependencies are passed to the base controller; the other four are kept in the
        /// fields above.
        /// </summary>
        public AreasController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IDatabaseOperations databaseOperations,
            IAPBManager apbManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            ITimeProvider timeProvider,
            IAdminActivityFactory adminActivityFactory, 
            MessageGenerator messageGenerator,
            IPrivilegeCache privilegeCache
            ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _apbManager = apbManager;
            _timeProvider = timeProvider;
            _databaseOperations = databaseOperations;
            _messageGenerator = messageGenerator;
        }

        /// <summary>
        /// Both routes bind to this action; without the SiteId segment, siteId is null and areas
        /// from every readable site are returned.
        /// </summary>
        [HttpGet("/api/Sites/{SiteId}/Areas")]
        [HttpGet("/api/Areas")]
        public async Task<ActionResult<GenericPagedResponse<Area>>> QueryAreas([FromRoute] int? siteId, [FromQuery] QueryArea request, CancellationToken ct = default)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();
            // Areas are reached through sites that are not soft-deleted and that the session may
            // read, so a live area in a hidden or deleted site never appears.
            IQueryable<Area> query = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.ReadOnly).SelectMany(e => e.Areas).FilterSoftDeleted();

            if (siteId.HasValue)
            {
                query = query.Where(e => e.SiteId == siteId.Value);
            }

            if (request.PartitionId.HasValue)
            {
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);
            }
            // The filter is applied before projection, so its field names refer to Area properties
            // rather than AreaResponse ones.
            query = query.OptionalFilter(request.Filter);

            // The projection stays an IQueryable, so the site-name join, ordering and paging can
            // all be translated into one database query.
            IQueryable<AreaResponse> result = query.Select(e => new AreaResponse()
            {
                Id = e.Id,
                Name = e.Name,
                Description = e.Description,
                AreaNumber = e.AreaNumber,
                PartitionId = e.PartitionId,
                Site = e.Site.Name,
                SiteId = e.SiteId

            });

            // Name ascending is supplied as the default ordering for the page.
            GenericPagedResponse<AreaResponse> queryResults = await this.DefaultPagedResponse(result, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
            return new OkObjectResult(queryResults);
        }

        /// <summary>
        /// Groups the visible sites by partition for an overview; the attribute names
        /// PartitionAdmin or CustomerAdmin on at least one partition.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.PartitionAdmin | Permissions.CustomerAdmin)]
        [HttpGet("/api/Areas/Overview")]
        public async Task<ActionResult<GetAreaOverviewResponse>> QueryAreasOverview(CancellationToken ct = default)
        {
            MainDatabaseContext db = await this.GetDb();
            HCCustomSession session = await this.GetAdminSession();

            // Unlike the paged lists, the sites with their partition and areas are loaded into
            // memory, because the grouping below is done in C#. BindCustomer limits them to the
            // session's customer.
            List<Site> siteQuery = await db.Sites.Include(c => c.Partition).Include(c => c.Areas).FilterSoftDeleted().FilterActorByPermission(session, Permissions.ReadOnly, Permissions.PartitionAdmin | Permissions.CustomerAdmin).BindCustomer(session.CustomerId).ToListAsync(ct);

            List<GetAreaOverviewResponse.AreaPartitionDefinition> results = new List<GetAreaOverviewResponse.AreaPartitionDefinition>();
            foreach (Site site in siteQuery)
            {
                // A linear lookup in the results merges sites that share a partition. For example,
                // sites in partitions 3, 5 and 3 yield two partition entries, with the first
                // holding two sites, in order of first appearance.
                GetAreaOverviewResponse.AreaPartitionDefinition? partition = results.FirstOrDefault(e => e.Id == site.PartitionId);
                if (partition == null)
                {
                    partition = new GetAreaOverviewResponse.AreaPartitionDefinition()
                    {
                        Id = site.Partition.Id,
                        Name = site.Partition.Name,
                        Sites = new List<GetAreaOverviewResponse.AreaSiteDefinition>()
                    };
                    results.Add(partition);
                }
                // Only live areas numbered 1 to 254 are listed, sorted by name, so area 0 and
                // numbers from 255 up are left out. The DeletedOn check is needed because
                // FilterSoftDeleted above applies to the sites, not to their included areas.
                partition.Sites.Add(new GetAreaOverviewResponse.AreaSiteDefinition()
                {
                    Id = site.Id,
                    Name = site.Name,
                    Areas = site.Areas.Where(c => c.DeletedOn == null && c.AreaNumber > 0 && c.AreaNumber < 255).OrderBy(c => c.Name).Select(c => new GetAreaOverviewResponse.AreaOverviewDefinition() { AreaNumber = c.AreaNumber, Id = c.Id, Name = c.Name }).ToList()
                });
            }


            return new OkObjectResult(new GetAreaOverviewResponse() { Results = results });
        }


        /// <summary>
        /// Returns 404 unless the user is reachable through a partition the session may see with
        /// the given permission sets.
        /// </summary>
        [HttpGet("/api/Users/{UserId}/Areas")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericPagedResponse<APBUserPositionViewModel>>> QueryUserAreas([FromRoute] int userId, [FromQuery] GenericPagedRequest<APBUserPositionViewModel> request, CancellationToken ct = default)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();
            DateTime now = _timeProvider.UtcNow();

            // The user is found through partition membership rows, checked by partition id and
            // user id. A user in several partitions yields one row per membership, and
            // FirstOrDefaultAsync keeps just one.
            User? user = await db.Partitions.FilterSoftDeleted().SelectMany(e => e.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.ReadWrite | Permissions.PartitionAdmin, Permissions.PartitionAdmin | Permissions.CustomerAdmin).Where(e => e.UserId == userId).Select(e => e.User).FirstOrDefaultAsync(ct);
            if (user == null)
            {
                return ReturnNotFoundError("userId", userId);
            }

            // Positions come from the customer's sites that the caller may read. The user lookup
            // above only gates access and does not further restrict this query.
            IQueryable<APBUserPosition> baseQuery = db.Sites.BindCustomer(session.CustomerId).FilterActorByPermission(session, Permissions.ReadOnly, Permissions.PartitionAdmin | Permissions.CustomerAdmin).SelectMany(a => a.APBUserPositions).Where(a => a.UserId == userId);

            IQueryable<APBUserPositionViewModel> query = baseQuery.Select(a => new APBUserPositionViewModel()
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

            // The default ordering is site name, area name, then the user's first and last name.
            GenericPagedResponse<APBUserPositionViewModel> queryResults = await this.DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "SiteName"), new OrderByDefinition(OrderByDirection.Ascending, "AreaName"), new OrderByDefinition(OrderByDirection.Ascending, "UserFirstName"),
            new OrderByDefinition(OrderByDirection.Ascending, "UserLastName"));
            return new OkObjectResult(queryResults);
        }

        /// <summary>
        /// When areaIds is empty or absent, positions in every area the caller may see are
        /// returned.
        /// </summary>
        [HttpGet("/api/Areas/Users")]
        public async Task<ActionResult<GenericPagedResponse<APBUserPositionViewModel>>> QueryUsersByArea([FromQuery] List<int> areaIds, [FromQuery] QueryUsersByArea request, CancellationToken ct = default)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();

            // Permission is checked per position, using the area's partition and the position's
            // user id, rather than per site as in QueryUserAreas.
            IQueryable<APBUserPosition> baseQuery = db.Sites.BindCustomer(session.CustomerId).SelectMany(a => a.APBUserPositions).FilterActorByPermission(session, e => e.Area.PartitionId, e => e.UserId, Permissions.ReadWrite | Permissions.PartitionAdmin, Permissions.PartitionAdmin | Permissions.CustomerAdmin);
            if (areaIds?.Count > 0)
            {
                // Whenever an area list is given, positions without an area are dropped.
                baseQuery = baseQuery.Where(e => e.AreaId != null && areaIds.Contains(e.AreaId.Value));
            }
            // Expired is compared with false, so a null value keeps expired positions. Only an
            // explicit false hides positions whose ExpiresOn is at or before now, and positions
            // with no expiry always stay.
            if (request.Expired == false)
            {
                baseQuery = baseQuery.Where(a => a.ExpiresOn == null || a.ExpiresOn > _timeProvider.UtcNow());
            }

            IQueryable<APBUserPositionViewModel> query = baseQuery.Select(a => new APBUserPositionViewModel()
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

            // Here the filter is applied after projection, so its field names refer to
            // APBUserPositionViewModel properties.
            if (request.Filter != null)
            {
                query = query.OptionalFilter(request.Filter);
            }

            GenericPagedResponse<APBUserPositionViewModel> queryResults = await this.DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "SiteName"), new OrderByDefinition(OrderByDirection.Ascending, "AreaName"), new OrderByDefinition(OrderByDirection.Ascending, "UserFirstName"),
            new OrderByDefinition(OrderByDirection.Ascending, "UserLastName"));
            return new OkObjectResult(queryResults);
        }

        /// <summary>
        /// Like QueryAreas, but it returns only the id, name and site id. The route's Permission
        /// value is passed on to the site permission filter.
        /// </summary>
        [HttpGet("/api/Sites/{SiteId}/Areas/ByPrivilege/{Permission}")]
        [HttpGet("/api/Areas/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<AreaDefinition>>> QueryAreasByPrivilege([FromRoute] int? siteId, [FromRoute] Permissions? permission, [FromQuery] QueryAreaByPrivilege request, CancellationToken ct = default)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();
            // The extra permission from the route narrows the sites further. As in QueryAreas,
            // soft-deleted areas are filtered out here.
            IQueryable<Area> query = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.ReadOnly, permission).SelectMany(e => e.Areas).FilterSoftDeleted();

            if (siteId.HasValue)
            {
                query = query.Where(e => e.SiteId == siteId.Value);
            }

            if (request.PartitionId.HasValue)
            {
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);
            }
            // As in QueryAreas, the filter runs against Area before the narrow projection.
            query = query.OptionalFilter(request.Filter);

            IQueryable<AreaDefinition> result = query.Select(a => new AreaDefinition()
            {
                Id = a.Id,
                Name = a.Name,
                SiteId = a.SiteId
            });

            GenericPagedResponse<AreaDefinition> queryResults = await this.DefaultPagedResponse(result, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
            return new OkObjectResult(queryResults);
        }

        /// <summary>
        /// Both the area id and the site id must match, so an existing area id requested under
        /// another site returns 404.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.ReadOnly)]
        [HttpGet("/api/Sites/{SiteId}/Areas/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<Area>>> FindArea([FromRoute] int id, [FromRoute] int siteId)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();
            // The full Area entity is returned rather than a projection, and this lookup takes no
            // cancellation token.
            Area? result = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.ReadOnly).SelectMany(e => e.Areas).FilterSoftDeleted().Where(a => a.Id == id && a.SiteId == siteId).FirstOrDefaultAsync();
            if (result == null)
            {
                return ReturnNotFoundError("id", id);
            }

            return new OkObjectResult(new GenericFindResponse<Area>(result));
        }

        /// <summary>
        /// Without the SiteId segment, siteId is null and is passed to ClearUserStatesByUser as it
        /// is.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.ReadWrite | Permissions.PartitionAdmin)]
        [HttpPost("/api/Users/{UserId}/ResetAPB")]
        [HttpPost("/api/Users/{UserId}/ResetAPB/{SiteId}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> ResetUsersAPBPositions([FromRoute] int userId, [FromRoute] int? siteId)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();
            // The user must belong to a live partition of the session's customer on which the
            // caller holds ReadWrite or PartitionAdmin.
            User? user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.ReadWrite | Permissions.PartitionAdmin).Select(e => e.User).Where(a => a.Id == userId).FirstOrDefaultAsync();
            if (user == null)
            {
                return ReturnNotFoundError("userId", userId);
            }
            // The number of cleared states reported by the manager is returned as Changes; nothing
            // is saved through this db context.
            int changes = await _apbManager.ClearUserStatesByUser(session.TenantId, user.Id, siteId);
            return new OkObjectResult(new GenericUpdateResponse() { Id = userId, Changes = changes });
        }

        /// <summary>
        /// Operator permission on the site is enough to clear every stored position for it.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Operator)]
        [HttpPost("/api/Sites/{SiteId}/ResetAPB")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<ResetSitesAPBResponse>> ResetSiteAPBPositions([FromRoute] int siteId)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();
            // A site that is missing, soft-deleted, belongs to another customer or lacks Operator
            // access for the caller yields the same 404.
            Site? site = await db.Sites.BindCustomer(session.CustomerId).FilterSoftDeleted().FilterActorByPermission(session, Permissions.Operator).FilterSoftDeleted().Where(a => a.Id == siteId).FirstOrDefaultAsync();
            if (site == null)
            {
                return ReturnNotFoundError("siteId", siteId);
            }
            int changes = await _apbManager.ClearUserStatesBySite(session.TenantId, site.Id);
            return new OkObjectResult(new GenericUpdateResponse() { Id = siteId, Changes = changes });
        }

        [RequiresAccessToAnyPartition(Permissions.ReadWrite)]
        [HttpPost("/api/Sites/{SiteId}/Areas")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericAddResponse>> AddArea([FromRoute] int siteId, [FromBody] AddArea request)
        {
            // Invalid request bodies return before any database access.
            if (!ValidateModelState(out ActionResult? result))
            {
                return result;
            }

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();
            // Name uniqueness is case-insensitive among live areas of the same site, and it is
            // checked before the site's existence and permission are checked.
            if (await db.Areas.FilterSoftDeleted().AnyAsync(a => a.Name.ToLower() == request.Name.ToLower() && a.SiteId == siteId))
            {
                return await this.ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new string[] { "Name" }));
            }
            // The site must be live and writable by the caller; otherwise the request returns 404.
            Site? site = await db.Sites.FilterSoftDeleted()
                                .FilterActorByPermission(session, Permissions.ReadWrite)
                                .FilterSoftDeleted()
                                .Where(p => p.Id == siteId)
                                .FirstOrDefaultAsync();
            if (site == null)
            {
                return ReturnNotFoundError("siteId", siteId);
            }
            // The area number is chosen from the site's live areas; see
            // FindNextAvailableAreaForSite for the range.
            int? areaNumber = this.FindNextAvailableAreaForSite(db, siteId);
            if (!areaNumber.HasValue)
            {
                // When every number from 1 to 253 is taken, the request fails with AreaMaxCount
                // against SiteId.
                result = await this.ReturnValidationError(request, new ValidationResult(Validation.AreaMaxCount, new string[] { nameof(request.SiteId) }));
                return result;
            }


            // The partition is copied from the site, so an area always shares its site's
            // partition.
            Area newArea = new Area(request.Name, areaNumber.Value, request.Description)
            {
                PartitionId = site.PartitionId,
                SiteId = site.Id
            };
            db.Areas.Add(newArea);
            // No SaveChangesAsync follows, so the Id returned below depends on SaveLinked having
            // saved the insert.
            await _adminActivityFactory.SaveLinked(db, newArea, ActivityType.Added);
            return new OkObjectResult(new GenericAddResponse() { Id = newArea.Id });
        }

        /// <summary>
        /// Returns the lowest number from 1 to 253 not held by a live area of the site, or null
        /// when all are used, and 0 is never handed out. For example, used numbers 0, 1, 2 and 4
        /// give 3.
        /// </summary>
        private int? FindNextAvailableAreaForSite(MainDatabaseContext db, int siteId)
        {
            // Soft-deleted areas are excluded, so their numbers can be reused; this query runs
            // synchronously.
            List<int> usedNums = db.Areas.Where(a => a.SiteId == siteId && a.DeletedOn == null).Select(a => a.AreaNumber).Distinct().ToList();
            for (int ii = 1; ii < 254; ii++)
            {
                if (usedNums.Contains(ii) == false)
                {
                    return ii;
                }
            }
            return null;
        }

        /// <summary>
        /// Binds a property bag onto the area, checks that the name is unique, validates the
        /// entity, saves it and then clears its cache entry.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.ReadWrite)]
        [HttpPut("/api/Sites/{SiteId}/Areas/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateArea([FromRoute] int id,[FromRoute] int siteId, [FromBody] GenericUpdateRequest request)
        {

            MainDatabaseContext db = await this.GetDb();

            HCCustomSession session = await this.GetAdminSession();

            // The area is loaded tracked and must sit in a live site the caller can write, under
            // the given site id.
            Area? result = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.ReadWrite).SelectMany(e => e.Areas).FilterSoftDeleted().Where(a => a.Id == id && a.SiteId == siteId).FirstOrDefaultAsync();
            if (result == null)
            {
                return ReturnNotFoundError("id", id);
            }
            // ValidateUniqueName is registered as the custom check for the Name property while the
            // request's properties are bound onto the area.
            await ProtectorNet.ModelBinder.ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<Area, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

            // The activity entry is added before validation, but a failed validation returns
            // before any save, so nothing is written.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            // Validate fills LastValidationResults, and those results are returned when it fails.
            if (!base.Validate(result))
            {
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }
            int changeCount = await db.SaveChangesAsync();

            // The cached entry keyed by Area:: and the id is cleared only after the save succeeds.
            _messageGenerator.ClearCacheEntry(session.TenantId, $"Area::{result.Id}");
            return new OkObjectResult(new GenericUpdateResponse() { Changes = changeCount, Id = id });
        }

        /// <summary>
        /// Compares lowercased names among the site's live areas, excluding the record itself, so
        /// renaming an area to its own name in another case passes. Values that are not strings are
        /// not checked and succeed.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, Area record, PropertyInfo property, object value)
        {
            if (value is string newName)
            {
                newName = newName.ToLower();
                bool conflicts = await db.Areas.Where(a => a.SiteId == record.SiteId && a.DeletedOn == null && a.Id != record.Id && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts)
                {
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(record.Name) });

                }
            }
            return ValidationResult.Success;
        }

        [RequiresAccessToAnyPartition(Permissions.ReadWrite)]
        [HttpDelete("/api/Sites/{SiteId}/Areas/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteArea([FromRoute] int siteId, [FromRoute] int id)
        {
            MainDatabaseContext db = await this.GetDb();
            HCCustomSession session = await this.GetAdminSession();

            Area? area = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.ReadWrite).SelectMany(e => e.Areas).FilterSoftDeleted().Where(a => a.Id == id && a.SiteId == siteId).FirstOrDefaultAsync();
            if (area == null)
            {
                // Unlike the other actions, a missing area returns a plain NotFoundObjectResult
                // that carries the id.
                return new NotFoundObjectResult(id);
            }
            // Area number 0 is treated as the site's default area and cannot be deleted.
            if (area.AreaNumber == 0)
            {
                var result = await this.ReturnValidationError(id, new ValidationResult(Validation.AreaCannotDeleteDefault, new string[] { nameof(area.Id) }));
                return result;
            }
            // Only live doors on live panels count. The first door that uses the area as either
            // its inside or outside area is named in the error.
            Door? inUseOn = await db.AllDoors.OfType<Door>().Where(a => a.DeletedOn == null && a.ParentPanel.DeletedOn == null).Where(a => a.InsideAreaId == area.Id || a.OutsideAreaId == area.Id).FirstOrDefaultAsync();
            if (inUseOn != null)
            {
                var result = await this.ReturnValidationError(id, new ValidationResult(string.Format(Validation.AreaInUse, inUseOn.Name), new string[] { nameof(area.Id) }));
                return result;
            }

            // The area is only marked as deleted; map objects for it are removed through the
            // connection as a separate step before SaveChangesAsync writes the mark and the
            // activity entry.
            area.DoSoftDelete();
            await this._databaseOperations.DeleteMapObjectsByArea(db.Database.GetDbConnection(), area.Id);
            _adminActivityFactory.Create(db, area, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericDeleteResponse(area.Id));
        }

    }
}
