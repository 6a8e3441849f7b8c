/*
 * Serves read-only HTTP queries for access privilege groups and for the floors and readers that
 * can be tied to them. Each local query takes the tenant database and the admin session from the
 * base controller, narrows the entity set by that session's permissions, drops soft-deleted rows,
 * applies any caller filter and hands the query to DefaultPagedResponse with a fallback sort
 * order. Several endpoints build a ReaderController, ElevatorController or UserController on the
 * spot and return its result, passing along this controller's shared dependencies. No endpoint
 * here writes data.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using System.Threading;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.AD;
using ProtectorNet.Database.SQL;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService {
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class AccessPrivilegeGroupsController : SydeRo {
        #region Services
        private readonly IADManager _adManager;
        private readonly IDatabaseOperations _databaseOperations;
        /// <summary>
        /// Not used by this controller's own queries, only passed to the reader and elevator
        /// controllers that it creates.
        /// </summary>
        private readonly Locksets.Schlage.Common.IEngageLink _engageLink;
        //called when injected automatically
        public AccessPrivilegeGroupsController(ILinkingManager linkingManager, IMultiTenantConfigurationManager tenantManager, IADManager adManager, IDatabaseOperations databaseOperations, ITenantDatabaseLocator dbLocator, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, Locksets.Schlage.Common.IEngageLink engageLink) : base(tenantManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) {
            _adManager = adManager;
            _databaseOperations = databaseOperations;
            _engageLink = engageLink;
        }
        #endregion

        /// <summary>
        /// The three routes share one action: a bare list, a list scoped to the route partition, or
        /// a list narrowed to a permission. Unbound route values stay null.
        /// </summary>
        [HttpGet("/api/AccessPrivilegeGroups")]
        [HttpGet("/api/Partitions/{PartitionId}/AccessPrivilegeGroups")]
        [HttpGet("/api/AccessPrivilegeGroups/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryAccessPrivilegeGroups(
            [FromRoute] ProtectorNet.Db.Permissions? permission = null,
            [FromRoute] int? partitionId = null,
            [FromQuery] GenericPagedPartitionRequest<AccessPrivilegeGroup> request = null,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // A partition in the route takes precedence, and the query string's PartitionId is
            // used only when the route has none.
            partitionId ??= request.PartitionId;

            // The session must be loaded first because FilterActorByPermission needs it to keep
            // only the groups this admin may see, optionally narrowed to the requested permission.
            IQueryable<AccessPrivilegeGroup> query = db.AccessPrivilegeGroups
                .FilterActorByPermission(session, default, permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            partitionId = partitionId ?? request.PartitionId;
            // With no partition from either source, groups from every partition the session can
            // see are returned.
            if(partitionId.HasValue)
                query = query.Where(e => e.PartitionId == partitionId);

            // Sorting by Name ascending is passed as the default order for paging.
            var response = await DefaultPagedResponse(query, request, ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(ProtectorNet.Db.AccessPrivilegeGroup.Name))
            );

            return Ok(response);
        }

        [HttpGet("/api/AccessPrivilegeGroups/AssignedToReader/{ids}")]
        public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryAssignedAccessPrivilegeGroups(
            [FromRoute] string ids,
            [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request = null,
            CancellationToken ct = default) {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The route segment is a comma-separated list, e.g. "3,7,12" becomes [3, 7, 12].
            // int.Parse throws on any piece that is not an integer, including the empty piece in
            // "3,,7".
            var subs = ids.Split(',');
            var idlist = subs.Select(int.Parse).ToArray();

            var query = db.AccessPrivilegeGroups
                .FilterActorByPermission(session)
                .FilterSoftDeleted()
                .Where(t => idlist.Contains(t.Id))
                .OptionalFilter(request.Filter);

            var response = await DefaultPagedResponse(query, request, ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(ProtectorNet.Db.AccessPrivilegeGroup.Name))
            );

            return Ok(response);
        }

        [HttpGet("/api/AccessPrivilegeGroups/NotAssignedToReader/{ids}")]
        public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryUnAssignedAccessPrivilegeGroups(
            [FromRoute] string ids,
            [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request = null,
            CancellationToken ct = default) {
            var db = await GetDb();
            var session = await GetAdminSession();
            var subs = ids.Split(',');
            var idlist = subs.Select(int.Parse).ToArray();

            var query = db.AccessPrivilegeGroups
                .FilterActorByPermission(session)
                .FilterSoftDeleted()
                .Where(t => !idlist.Contains(t.Id))
                .OptionalFilter(request.Filter);

            var response = await DefaultPagedResponse(query, request, ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(ProtectorNet.Db.AccessPrivilegeGroup.Name))
            );

            return Ok(response);
        }

        [HttpGet("/api/Users/{UserId}/AccessPrivilegeGroups")]
        [HttpGet("/api/Users/{UserId}/AccessPrivilegeGroups/{Unselect}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryAccessPrivilegeGroupsByUser(
            [FromRoute] int userId,
            [FromRoute] string unselect,
            [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request,
            CancellationToken ct = default)
        {
            // All the work is done by a new UserController. Its awaited result is wrapped in a 200
            // response, and the unselect route segment is passed through unchanged.
            return Ok(await new UserController().QueryAccessPrivilegeGroupsByUser(userId, unselect, request, ct));
        }

        [HttpGet("/api/AccessPrivilegeGroups/AvailableFloors/{PartitionId}")]
        [FeatureGate(VendorFeatureFlags.ProtectorNetSmart)]
        public async Task<ActionResult<GenericPagedResponse<FloorInfo>>> QueryFloorsByPartition([FromRoute] int partitionId, [FromQuery] GenericPagedRequest<FloorInfo> request, CancellationToken ct = default) {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Elevators are kept only if both they and their parent panel are not deleted and the
            // panel is in the requested partition. The permission check keys on the panel's
            // partition and the elevator id and needs View or Read. Floors are then flattened out
            // and their own soft-deleted rows removed.
            IQueryable<FloorInfo> query = db.Elevators.FilterSoftDeleted()
                .Where(e => e.ParentPanel.DeletedOn == null && e.ParentPanel.PartitionId == partitionId)
                .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View | Permissions.Read)
                .SelectMany(a => a.Floors).FilterSoftDeleted()
                .OptionalFilter(request.Filter)
                .Select(r => new FloorInfo {
                    Name = r.Name,
                    Id = r.Id,
                    ParentPanelId = r.Parent.ParentPanelId,
                    ParentName = r.Parent.Name,
                    FloorNumber = r.FloorNumber,
                    ElevatorId = r.Parent.Id
                });

            // Floors are grouped by elevator name and, within one elevator, sorted by floor
            // number.
            var response = await DefaultPagedResponse(query, request, ct,
               new OrderByDefinition(OrderByDirection.Ascending, nameof(FloorInfo.ParentName)),
               new OrderByDefinition(OrderByDirection.Ascending, nameof(FloorInfo.FloorNumber))
            );

            return Ok(response);
        }


        [HttpGet("/api/AccessPrivilegeGroups/AvailableReaders/{PartitionId}")]
        public async Task<ActionResult<GenericPagedResponse<ReaderInfo>>> QueryReadersByPartition([FromRoute] int partitionId, [FromQuery] GenericPagedRequest<ReaderInfo> request, CancellationToken ct = default)
        {
            // The reader list for a partition comes from a ReaderController built from this
            // controller's dependencies, and its ActionResult is returned as it is.
            var result = await new ReaderController(this._linkingManager, this._tenantManager, this._dbLocator, this._adminActivityFactory, this._privilegeCache, this._engageLink).QueryReadersByPartition(partitionId, request, ct);
            return result;
        }

        [HttpGet("/api/AccessPrivilegeGroups/{Id}/Floors")]
        public async Task<ActionResult<GenericPagedResponse<FloorAssignmentInfo>>> QueryAssignedFloors(
            [FromRoute] int id,
            [FromQuery] GenericPagedRequest<FloorAssignmentInfo> request,
            CancellationToken ct = default) {

            var db = await GetDb();
            var session = await GetAdminSession();

            // The query starts from the single non-deleted group with this id and expands to its
            // floor assignments. Each assignment is permission-checked through its floor's
            // elevator and panel partition.
            IQueryable<FloorAssignmentInfo> query = db.AccessPrivilegeGroups.FilterSoftDeleted()
                .Where(a => a.Id == id)
                .SelectMany(a => a.FloorsAssigned)
                .FilterActorByPermission(session, e => e.Floor.Parent.ParentPanel.PartitionId, e => e.Floor.Parent.Id, Permissions.View | Permissions.Read)
                .Select(a => new FloorAssignmentInfo {
                    Id = a.FloorId,
                    Name = a.Floor.Name,
                    TimeZoneId = a.UserTimeZoneId,
                    ParentName = a.Floor.Parent.Name,
                    ParentPanelId = a.Floor.Parent.ParentPanelId,
                    ElevatorId = a.Floor.Parent.Id
                })
                .Distinct();

            // The order is elevator name, then floor name.
            var response = await DefaultPagedResponse(query, request, ct,
              new OrderByDefinition(OrderByDirection.Ascending, nameof(FloorAssignmentInfo.ParentName)),
              new OrderByDefinition(OrderByDirection.Ascending, nameof(FloorAssignmentInfo.Name))
            );

            return Ok(response);
        }

        [HttpGet("/api/AccessPrivilegeGroups/{Id}/Floors/Unassigned")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [FeatureGate(VendorFeatureFlags.ProtectorNetSmart)]
        public async Task<ActionResult<GenericPagedResponse<FloorAssignmentInfo>>> QueryUnassignedFloors([FromRoute] int id, [FromQuery] GenericPagedRequest<FloorAssignmentInfo> request, CancellationToken ct = default)
        {
            // The list comes from ElevatorController.QueryElevators filtered by the AssignToAPG
            // privilege. The route id is not passed to that call.
            var result = await new ElevatorController(this._linkingManager, this._tenantManager, this._dbLocator, this._adminActivityFactory, this._privilegeCache, this._engageLink).QueryElevators(request, privilege: ProtectorNet.Db.Permissions.AssignToAPG, ct: ct);
            // The delegate's ActionResult<T> is unwrapped to its inner result so it can be
            // returned through this action's own ActionResult<T>.
            return result.Result;
        }

        [HttpGet("/api/AccessPrivilegeGroups/{Id}/Readers")]
        public async Task<ActionResult<GenericPagedResponse<ReaderAssignmentInfo>>> QueryAssignedReaders([FromRoute] int id, [FromQuery] GenericPagedRequest<ReaderAssignmentInfo> request, CancellationToken ct = default)
        {
            // The group id is passed to ReaderController.QueryReaders, and its result is returned
            // unchanged.
            var result = await new ReaderController(this._linkingManager, this._tenantManager, this._dbLocator, this._adminActivityFactory, this._privilegeCache, this._engageLink).QueryReaders(request, id);
            return result;
        }

        [HttpGet("/api/AccessPrivilegeGroups/{Id}/Readers/Unassigned")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericPagedResponse<ReaderAssignmentInfo>>> QueryUnassignedReaders([FromRoute] int id, [FromQuery] GenericPagedRequest<ReaderAssignmentInfo> request, CancellationToken ct = default)
        {
            // As with unassigned floors, this asks the reader controller for readers with the
            // AssignToAPG privilege and does not pass the route id.
            var result = await new ReaderController(this._linkingManager, this._tenantManager, this._dbLocator, this._adminActivityFactory, this._privilegeCache, this._engageLink).QueryReaders(request, privilege: ProtectorNet.Db.Permissions.AssignToAPG, ct: ct);
            return result.Result;
        }
    }
}
