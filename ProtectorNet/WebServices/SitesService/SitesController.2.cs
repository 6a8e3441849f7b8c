using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Documentation;
using System.ComponentModel.DataAnnotations;
using static ProtectorNet.WebAPI.Common.InternalDocumentation;

namespace ProtectorNet.WebServices.SitesService
{
    /// <summary>
    /// This controller enables the operations over Site entities.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class SitesController : SydeRo
    {
        /// <summary>
        /// Creates the controller.
        /// </summary>
        /// <param name="multiTenantConfigurationManager">Service that retrieves the tenant configuration of the tenant requesting this http request.</param>
        /// <param name="dbLocator">Service that obtains the connection string and opens a connection to the main database of current tenant. This database contains the Root element.</param>
        public SitesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        /// <summary>
        /// Performs a paginated filtered select for Site by partition or global.
        /// </summary>
        /// <param name="request">Request with information about pagination, ordering and filter.</param>
        /// <returns>A paginated set of Sites.</returns>
        [HttpGet("/api/Sites")]
        [HttpGet("/api/Partitions/{PartitionId}/Sites")]
        [RequiresAccessToAnyPartition(Permissions.SitesRead)]
        public async Task<ActionResult<GenericPagedResponse<Site>>> QuerySites(
            [FromRoute] int? partitionId,
            [FromQuery] QuerySite request,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var query = db.Sites
                .FilterActorByPermission(session, Permissions.SitesRead)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // The route partition wins; the query-string PartitionId is used only when the route
            // has none.
            if (partitionId == null)
                partitionId = request.PartitionId;

            if (partitionId != null)
                query = query.Where(a => a.PartitionId == partitionId);

            // Sites are ordered by Name ascending by default.
            var response = await DefaultPagedResponse(
                query,
                request,
                ct,
                orderDefinitions: new[]
                {
                    new OrderByDefinition(OrderByDirection.Ascending, "Name")
                }
            );

            return Ok(response);
        }

        [HttpGet("/api/Sites/ByPrivilege/{Permission}")]
        [HttpGet("/api/Partitions/{PartitionId}/Sites/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<SiteDefinition>>> QuerySitesByPrivilege(
            [FromRoute] int? partitionId,
            [FromRoute] Permissions? permission,
            [FromQuery] GenericPagedRequest<SiteDefinition> request,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            PermissionResult perm = null;
            try
            {
                // If this constructor throws InvalidOperationException, perm stays null and every
                // SiteDefinition gets Panels = null; the sites are then limited only by the actor
                // filter below.
                perm = new PermissionResult(session, Permissions.PanelsRead, permission);
            }
            catch (InvalidOperationException)
            {
                // Is ok, it will then use actor filter
            }

            // perm is captured in the projection, so one query either builds the panel id list for
            // every site or for none. Only panels with no DeletedOn are listed, and they are
            // checked against the allow and deny sets of perm. The request filter runs after the
            // projection, so it sees SiteDefinition fields, not Site fields.
            var query = db
                .Sites
                .FilterActorByPermission(session, Permissions.SitesRead, specifiedPermissions: permission)
                .FilterSoftDeleted()
                .Select(a => new SiteDefinition
                {
                    Id = a.Id,
                    Name = a.Name,
                    Description = a.Description,
                    Panels = perm != null ? a
                        .Panels
                            .Where(e =>
                                e.DeletedOn == null
                                && ( // Site must be accessible
                                    (perm.GlobalAllow && !perm.PartitionDeny.Contains(a.PartitionId) && !perm.ActorDeny.Contains(e.Id))
                                    || (!perm.GlobalAllow && (perm.PartitionAllow.Contains(a.PartitionId) && !perm.ActorDeny.Contains(e.Id)) || !perm.PartitionDeny.Contains(a.PartitionId) && perm.ActorAllow.Contains(e.Id))
                                )
                            )
                        .Select(b => b.Id)
                        : null,
                    PartitionId = a.PartitionId
                })
                .OptionalFilter(request.Filter);

            // Avoid partition conflict
            if (partitionId.HasValue) query = query.Where(a => a.PartitionId == partitionId.Value);

            var response = await DefaultPagedResponse(
                query,
                request,
                ct,
                orderDefinitions: new[]
                {
                    new OrderByDefinition(OrderByDirection.Ascending, "Name")
                }
            );

            return Ok(response);
        }

        /// <summary>
        /// Performs a search for a site, by its ID.
        /// </summary>
        /// <param name="id">Site id.</param>
        /// <returns>The site if it exists.</returns>
        [HttpGet("/api/Sites/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [RequiresAccessToAnyPartition(Permissions.SitesRead)]
        public async Task<ActionResult<GenericFindResponse<Site>>> FindSite(
            [FromRoute] int id,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var site = await db.Sites
                .FilterActorByPermission(session, Permissions.SitesRead)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            // A site hidden by the permission filter or soft-deleted returns the same 404 as a
            // missing id.
            if (site == null)
                return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<Site>(site));
        }


        /// <summary>
        /// Creates a new site.
        /// </summary>
        /// <param name="request">Data for the new site.</param>
        /// <returns></returns>
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [HttpPost("/api/Sites")]
        [RequiresAccessToAnyPartition(Permissions.SitesCreate)]
        public async Task<ActionResult<GenericAddResponse>> AddSite(
            [FromBody] AddSite request)
        {
            // Model state is checked before any database access, so invalid bodies never open a
            // connection.
            var isValid = ValidateModelState(out ActionResult result);
            if (!isValid)
                return result;

            var db = await GetDb();
            var session = await GetAdminSession();

            // Check if name is repeated.
            var targetConflictName = db.Sites.BindCustomer(session.CustomerId).FilterSoftDeleted();

            // Uniqueness here spans every non-deleted site of the customer in any partition,
            // compared lower-cased on both sides. Renaming through UpdateSite checks only the
            // site's own partition.
            bool anyConflict = targetConflictName.Where(a => a.Name.ToLower() == request.Name.ToLower()).Any();
            if (anyConflict)
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));

            // Validate timezone
            if (!TimeZoneInfo.GetSystemTimeZones().Any(a => a.StandardName == request.TimeZone))
                return await ReturnValidationError(request, new ValidationResult(Validation.TimeZoneNotFound, new[] { nameof(request.TimeZone) }));

            // The partition must belong to the session's customer, must not be soft-deleted and
            // must grant SitesCreate. Any other case returns 404, so a partition the admin cannot
            // create in looks the same as one that does not exist.
            var targetPartition = PermissionQueryableHelpers.FilterPartitionByPermission(db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted(), session, Permissions.SitesCreate);
            var partition = await targetPartition.FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null)
                return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);

            // Only the Partition navigation is set; the partition was loaded through this context,
            // so the site's PartitionId comes from that tracked entity.
            var site = new Site(request.Name, request.Description, request.TimeZone)
            {
                Partition = partition,
                CustomerId = session.CustomerId
            };

            // Create default area. Every site requires an area entity.
            var area = new Area(DefaultNames.Area_Name, 0, DefaultNames.Area_Description)
            {
                Partition = site.Partition,
                Site = site
            };

            // Make sure the area entity is sent first.
            db.Areas.Add(area);

            // Now, the site.
            db.Sites.Add(site);

            // The Id returned below is produced by the store, so the site has to be persisted
            // before the response is built.
            await _adminActivityFactory.SaveLinked(db, site, ActivityType.Added);

            // Assign privileges for this new element.
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.SitesCreate, site.PartitionId, site);

            return Ok(new GenericAddResponse
            {
                Id = site.Id
            });
        }

        /// <summary>
        /// Searches in the database for the site with specified id.
        /// Performs a partial update on allowed properties.
        /// </summary>
        /// <param name="id">Site id.</param>
        /// <param name="request">The list of changes to perform on the target site.</param>
        /// <returns></returns>
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [HttpPut("/api/Sites/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.SitesUpdate)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateSite(
            [FromRoute] int id,
            [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var result = await db.Sites
                .FilterActorByPermission(session, Permissions.SitesUpdate)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // Changes to Name also run ValidateUniqueName, so a name taken in the same partition
            // is rejected during binding.
            await ModelBinder.ModelBinder.Bind(
                result,
                request.Properties,
                db,
                ModelBinderCustomCheck<Site, MainDatabaseContext>.Create(static a => a.Name, ValidateUniqueName));

            // When validation fails, nothing is saved, so the activity entry and the bound changes
            // never reach the store from this request.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            if (!Validate(result))
            {
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }

            // The count covers every entity written by this save, not only the site's changed
            // properties.
            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse
            {
                Changes = changeCount,
                Id = id
            });
        }


        /// <summary>
        /// Deletes a site with the given id.
        /// </summary>
        /// <param name="id">Site to delete.</param>
        /// <returns></returns>
        [HttpDelete("/api/Sites/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [RequiresAccessToAnyPartition(Permissions.Delete_Sites)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteSite(
            [FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The panel check and the area loop below read these collections from the loaded
            // entity, so both must be included here.
            var site = await db.Sites
                .Include(e => e.Panels)
                .Include(e => e.Areas)
                .FilterActorByPermission(session, Permissions.Delete_Sites)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            // Sites without SitesDelete access return 404 here, the same as ids that do not exist.
            if (site == null)
                return ReturnNotFoundError(nameof(id), id);

            // A site that still has panels that are not deleted cannot be removed.
            if (site.Panels.Where(a => !a.DeletedOn.HasValue).Any())
            {
                // The validation error carries only the id, with no member names.
                return await ReturnValidationError(id, new ValidationResult(Validation.SiteInUse));
            }

            // Must do soft-delete
            foreach (var area in site.Areas)
            {
                // Areas are soft-deleted with their site, including the default area created in
                // AddSite.
                area.DoSoftDelete();
            }
            site.DoSoftDelete();
            _adminActivityFactory.Create(db, site, ActivityType.Deleted);

            // One save writes the area and site soft-deletes together with the activity entry.
            await db.SaveChangesAsync();

            return Ok(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Check if the given name is not in conflict for the site.
        /// </summary>
        /// <param name="db">Database to use for any queries</param>
        /// <param name="record">The record that accepts the request</param>
        /// <param name="property">The property that is about to update (Yes, we know is name)</param>
        /// <param name="value">The value that the server is going to assign</param>
        /// <returns>Validation error if the name already exists</returns>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, Site record, System.Reflection.PropertyInfo property, object value)
        {
            // Values that are not strings, including null, skip the check and return Success.
            if (value is string newName)
            {
                newName = newName.ToLower();

                // A conflict requires the same partition and customer and no DeletedOn. The site's
                // own row is excluded, so keeping the name or changing only its case passes.
                bool anyConflict = await db.Sites
                    .Where(a =>
                        a.PartitionId == record.PartitionId &&
                        a.DeletedOn == null &&
                        a.Id != record.Id &&
                        a.CustomerId == record.CustomerId &&
                        a.Name.ToLower() == newName)
                    .AnyAsync();

                if (anyConflict) return new ValidationResult(Validation.NameInUse, new[] { nameof(record.Name) });
            }

            return ValidationResult.Success;
        }

    }
}
