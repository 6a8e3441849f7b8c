/*
 * Serves the HTTP endpoints for partitions: listing them (optionally narrowed to a named
 * permission), fetching one, renaming or otherwise updating one, assigning a user to one, and
 * listing a given user's partitions. Every action first gets a database context and the admin
 * session, then narrows the partition query by customer, soft deletion, the session's permissions
 * and, where set, the session's partition scope before reading or changing anything. Read actions
 * project or page the filtered query with Name ascending as the default order. Write actions
 * record an admin activity on the same context before calling SaveChangesAsync, and the user
 * assignment then triggers a linking push.
 */
using Microsoft.EntityFrameworkCore;
using LinqKit;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Licensing;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.Server;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.PanelChangeTracker;
using System.Net.Mail;
using ProtectorNet.MultiTenant.Database;
using System.Linq.Expressions;
using ProtectorNet.ByteTable;

namespace ProtectorNet.WebServices.PartitionsService
{
   [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Partitions Service", "Manage partitions within your system")]
    public partial class PartitionsController : SydeRo
    {
        /// <summary>
        /// Collaborators supplied by the constructor; being readonly, each is fixed for the life of
        /// the controller instance.
        /// </summary>
        private readonly IByteTableDirector _byteTableDirector;
        private readonly Config.Abstract.IPathLocator _pathLocator;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ILicenseManager _licenseManager;
        private readonly ILinkingCachedDataManager _linkingCachedDataManager;
        private readonly IPanelChangeTracker _panelChangeTracker;
        private readonly Controllers.IPanelDataManager _panelDataManager;
        private readonly Controllers.IRealtimeNotificationReporter _realtimeNotificationReporter;
        private readonly RuleLoader _ruleLoader;
        private readonly IRuleManager _ruleManager;
        private readonly IRuleMetadataManager _ruleMetadataManager;
        private readonly TaskManager.ITaskManager _taskManager;
        private readonly DateHelpers.ITimeProvider _timeProvider;

        private readonly BiDirectionalLink.IWebServerLink _webServerLink;
        private readonly Database.SQL.IDatabaseOperations _databaseOperations;
        private readonly Locksets.Schlage.Common.IEngageLink _engageLink;

        /// <summary>
        /// Five dependencies are passed to the SydeRo base constructor; the rest are stored in this
        /// class's readonly fields.
        /// </summary>
        public PartitionsController(Locksets.Schlage.Common.IEngageLink engageLink,
                                 CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager,
                                 ITenantDatabaseLocator dbLocator,
                                 ILinkingManager linkingManager,
                                    BiDirectionalLink.IWebServerLink webServerLink,
                                    Controllers.IPanelDataManager panelDataManager,
                                 ILicenseManager licenseManager,
                                 IPanelChangeTracker panelChangeTracker,
                                 ILinkingCachedDataManager linkingCachedDataManager,
                                 IByteTableDirector byteTableDirector,
                                 Controllers.IRealtimeNotificationReporter realtimeNotificationReporter,
                                 RuleLoader ruleLoader,
                                 IRuleManager ruleManager,
                                 IRuleMetadataManager ruleMetadataManager,
                                 ILicenseDirector licenseDirector,
                                 TaskManager.ITaskManager taskManager,
                                 Config.Abstract.IPathLocator pathLocator,
                                 DateHelpers.ITimeProvider timeProvider,
                                 Database.SQL.IDatabaseOperations databaseOperations,
                                 AdminActivity.IAdminActivityFactory adminActivityFactory,
                                 Auth.Abstract.IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
            _pathLocator = pathLocator;
            _webServerLink = webServerLink;
            _panelChangeTracker = panelChangeTracker;
            _panelDataManager = panelDataManager;
            _licenseManager = licenseManager;
            _linkingCachedDataManager = linkingCachedDataManager;
            _byteTableDirector = byteTableDirector;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _ruleLoader = ruleLoader;
            _ruleManager = ruleManager;
            _ruleMetadataManager = ruleMetadataManager;
            _taskManager = taskManager;
            _licenseDirector = licenseDirector;
            _databaseOperations = databaseOperations;
            _engageLink = engageLink;
        }

        /// <summary>
        /// Filters are applied in order: customer binding, soft-delete removal, the caller's
        /// optional filter, then the View_Partitions permission check, so paging only counts rows
        /// the session may see.
        /// </summary>
        [HttpGet("/api/Partitions")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<GenericPagedResponse<Partition>>> Get([FromQuery] QueryPartitions request)
        {
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();

            var query = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);


            query = query.FilterGlobalByPermission(session, Permissions.View_Partitions);


            // An empty scope means no extra restriction; a non-empty one is a whitelist, e.g.
            // scope {3, 7} returns at most partitions 3 and 7 even when permissions would allow
            // more.
            if (session.PartitionScope.Count() > 0)
            {
                // Copying the scope into a local lets the query expression capture one collection
                // whose Contains call EF Core turns into a membership test in SQL.
                var scoped = session.PartitionScope;

                query = query.Where(a => scoped.Contains(a.Id));
            }

            // Only Id, Name and Description are selected, so other partition columns are neither
            // read nor returned.
            var newQuery = query.Select(a => new PartitionWrapper()
                                            {
                                                Id = a.Id,
                                                Name = a.Name,
                                                Description = a.Description
                                            });

            // Name ascending is passed as the default ordering for paging.
            var response = await DefaultPagedResponse(newQuery, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(PartitionWrapper.Name)));

            return Ok(response);
        }

        /// <summary>
        /// Same pipeline as the plain list, except FilterGlobalByPermission also receives the
        /// permission taken from the route, e.g. /api/Partitions/ByPrivilege/Edit_Partitions adds
        /// Edit_Partitions beside View_Partitions.
        /// </summary>
        [HttpGet("/api/Partitions/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<Partition>>> Get([FromRoute] Permissions permission, [FromQuery] QueryPartitionsByPrivilege request)
        {

            MainDatabaseContext db = await GetDb();

            var session = await GetAdminSession();

            var query = db.Partitions
                                .BindCustomer(session.CustomerId)
                                .FilterSoftDeleted()
                                .OptionalFilter(request.Filter)
                                            .FilterGlobalByPermission(session, Permissions.View_Partitions, permission);

            if (session.PartitionScope.Count() > 0)
            {
                var scoped = session.PartitionScope;

                query = query.Where(a => scoped.Contains(a.Id));
            }

            var newQuery = query.Select(a => new PartitionWrapper()
            {
                Id = a.Id,
                Name = a.Name,
                Description = a.Description
            });

            var response = await DefaultPagedResponse(newQuery, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(PartitionWrapper.Name)));
            
            return Ok(response);
        }

        /// <summary>
        /// No optional filter here; the id match comes after every visibility filter, so a
        /// partition of another customer, a soft-deleted one, or one outside the scope all produce
        /// the same NotFound carrying the requested id.
        /// </summary>
        [HttpGet("/api/Partitions/{Id}")]
        public async Task<ActionResult<GenericFindResponse<Partition>>> Get([FromRoute] int id)
        {
            MainDatabaseContext db = await GetDb();

            var session = await GetAdminSession();

            var query = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.View_Partitions);

            if (session.PartitionScope.Count() > 0)
            {
                var scoped = session.PartitionScope;

                query = query.Where(a => scoped.Contains(a.Id));
            }

            // Runs as a single query; FirstOrDefaultAsync yields null rather than throwing when no
            // row survives the filters.
            var Partition = await query.Where(a => a.Id == id).FirstOrDefaultAsync();

            if (Partition is null)
                return NotFound(id);

            return Ok(new GenericFindResponse<Partition>(Partition));
        }


        
        #region Private
        

        /// <summary>
        /// Each of the three steps sits in its own try block with an empty catch, so a failure in
        /// one neither stops the later steps nor reaches the caller.
        /// </summary>
        private void CleanupDeletedPanel(Auth.Abstract.IAdminSession session, HardwarePanel panel)
        {
            try
            {
                // The panel id is cast to uint because ClearStoredTables takes an array of
                // unsigned ids; here it holds just this one panel.
                _byteTableDirector.ClearStoredTables(session.TenantId, new uint[] { (uint)panel.Id });
            }
            catch { }

            try
            {
                // The cache is cleared under two keys, one built from the panel id and one from
                // its MAC address, e.g. panel 12 gives "Comm::Panel::12".
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{panel.Id}");
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{panel.PanelMacAddress}");
            }
            catch { }

            try
            {
                _webServerLink.DisconnectPanel(session.TenantId, panel.PanelMacAddress);
            }
            catch { }
        }

        #endregion
        #region Put

        /// <summary>
        /// Assigns a user to a partition: the partition must pass View_Partitions and
        /// Edit_Partitions, the user must exist, an existing link returns early, and the user must
        /// then be reachable through a partition link the session can edit before the new link is
        /// added and saved.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Edit_Partitions)]
        [HttpPut("/api/Partitions/{Id}/Users/{UserId}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromRoute] int userId)
        {
            MainDatabaseContext db = await GetDb();

            var session = await GetAdminSession();

            //This grabs both partitions, but admins dont really secure partition checks. Permissions do. So if they want to assign a partition, it would have been checked by the abstract already.            
            var firstCheckQ = db.Partitions.FilterSoftDeleted();

            // Unlike the other lookups this one applies no BindCustomer call; only the soft-delete
            // filter and the two permissions narrow it.
            firstCheckQ = firstCheckQ.FilterPartitionByPermission(session, Permissions.View_Partitions, Permissions.Edit_Partitions);

            var result = await firstCheckQ
                           .Where(a => a.Id == id).FirstOrDefaultAsync();

            if (result is null)
                return NotFound(id);
            
            // The user's partition links are included so the duplicate check below works on loaded
            // data.
            var user = await db.Users.FilterSoftDeleted().Include(a => a.Partitions).Where(e => e.Id == userId).FirstOrDefaultAsync();

            if (user is null)
                return NotFound(userId);

            // Repeating an assignment is harmless: nothing is saved, Changes is 0 and Id is the
            // user's id.
            if (user.Partitions.Any(e => e.PartitionId == id))
                return Ok(new GenericUpdateResponse { Id = user.Id, Changes = 0 });


            // The user is looked up a second time through partition-to-user links filtered by
            // Edit_Partitions, e.g. a user linked only to partition 2, where the session lacks
            // Edit_Partitions, comes back null and gets NotFound; a user with no partition links
            // at all cannot be found this way.
            user = await db.Partitions
                .BindCustomer(session.CustomerId)
                .Include(a => a.Users).ThenInclude(a => a.Partition)
                .FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Partitions)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();
            
            if (user is null)
                return NotFound(userId);

            // The link is added to the user's tracked collection, so SaveChangesAsync inserts it
            // as a new row.
            user.Partitions.Add(new UserPartitions() { User = user, Partition = result });

            // The activity is logged with the partition as target and the user as the added child.
            _adminActivityFactory.Create(db, result, ActivityType.AddedChildToTarget, user);

            // The count covers every row written by this save; the linking trigger that follows
            // runs only if the save completes, passing the partition's customer and id, the user
            // and the Added trigger.
            int changeCount = await db.SaveChangesAsync();


            //push
            await _linkingManager.TriggerDbUser(session.TenantId, session, db, result.CustomerId, result.Id, user, Linking.Triggers.UserDbTriggers.Added, "PartitionAssignment", id); 

            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }


        #endregion
        #region Put
        /// <summary>
        /// A partition outside the session's Edit_Partitions reach is reported as a validation
        /// error on Id rather than as NotFound.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Edit_Partitions)]
        [HttpPut("/api/Partitions/{Id}")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            MainDatabaseContext db = await GetDb();

            var session = await GetAdminSession();

            var result = await db.Partitions.BindCustomer(session.CustomerId)
                                    .FilterSoftDeleted()
                                    .FilterPartitionByPermission(session, Permissions.Edit_Partitions)
                                    .Where(a => a.Id == id).FirstOrDefaultAsync();

            if (result is null)
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.PartitionNotFound, new string[] { nameof(Partition.Id) }) });

            // Request properties are copied onto the tracked entity, with changes to Name also run
            // through ValidateUniqueName as a custom check.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<Partition, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

            // The activity is recorded before validation; when validation fails the context is not
            // saved in this request, so neither the edits nor the activity are written.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            // Only a valid entity is saved; otherwise the results gathered in
            // LastValidationResults are returned to the caller.
            if (Validate(result))
            {
                int changeCount = await db.SaveChangesAsync();

                return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
            }

            
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
        #endregion
        #region Post


        #endregion

        #region Relationships
        #region UserPartition GET
        /// <summary>
        /// Lists a user's partitions in two steps: first the user must be reachable through a
        /// partition link the session can see under View_Users, or the call returns NotFound.
        /// </summary>
        [HttpGet("/api/Users/{UserId}/Partitions")]
        public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> Get([FromRoute] int userId, [FromQuery] QueryPartitionsByUser request)
        {
            var db = await GetDb();

            var session = await GetAdminSession();


            var user = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();

            if (user is null)
                return NotFound(userId);

            // The user's id is captured as a constant, and only partitions linked to that user
            // that pass both View_Partitions and View_Users are kept; Distinct removes repeated
            // rows before paging by Name.
            var query = db.Partitions
                                .FilterSoftDeleted()
                                .FilterPartitionByPermission(session, Permissions.View_Partitions, Permissions.View_Users)
                                         .Where(a => a.Users.Any(b => b.UserId == user.Id))
                                         .OptionalFilter(request.Filter)
                                         .Distinct();


            var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(Partition.Name)));

            return Ok(response);
        }
        #endregion
        #endregion
    }

}
