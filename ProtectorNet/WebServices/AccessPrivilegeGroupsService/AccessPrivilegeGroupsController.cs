/*
 * Serves read-only, sorted and paged lists of access privilege groups, the floors available in a
 * partition, and the floors and users assigned to one group. Every action follows the same path:
 * open a tenant database context, get the admin session, build one LINQ query narrowed by that
 * admin's permissions and by soft-delete state, then await DefaultPagedResponse with a fallback
 * ordering. Filters come from both route segments and the query-string request object. Id lists in
 * routes arrive as comma-separated integers.
 */
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using LinqKit;
using Microsoft.AspNetCore.Authentication.Cookies;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.AD;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.EntraID;
using ProtectorNet.Obsidian.Kaba;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService;

[Route("[controller]")]
[Authorize(AuthenticationSchemes = $"{CookieAuthenticationDefaults.AuthenticationScheme},apikey,odysseykey")]
public partial class AccessPrivilegeGroupsController : SydeRo
{
    private readonly IADManager _adManager;
    private readonly IDatabaseOperations _databaseOperations;
    private readonly IEngageLink _engageLink;
    private readonly IDSRAccessPointLink _dsrAccessPointLink;
    private readonly IOdysseyDSRLink _odysseyDSRLink;
    private readonly IEntraID _entraIDServer;
    private readonly IKabaEventServer _kabaEventServer;
    /// <summary>
    /// Five of the dependencies go to SydeRo; the other seven are kept in the readonly
    /// fields above.
    /// </summary>
    public AccessPrivilegeGroupsController(
        ILinkingManager linkingManager,
        IMultiTenantConfigurationManager tenantManager,
        IADManager adManager,
        IDatabaseOperations databaseOperations,
        ITenantDatabaseLocator dbLocator,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        IEngageLink engageLink,
        IDSRAccessPointLink dSRAccessPointLink,
        IOdysseyDSRLink odysseyDSRLink,
        IEntraID entraIDServer,
        IKabaEventServer kabaEventServer) : base(tenantManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _adManager = adManager;
        _databaseOperations = databaseOperations;
        _engageLink = engageLink;
        _dsrAccessPointLink = dSRAccessPointLink;
        _odysseyDSRLink = odysseyDSRLink;
        _entraIDServer = entraIDServer;
        _kabaEventServer = kabaEventServer;
    }

    /// <summary>
    /// Query Access Privilege Groups
    /// </summary>
    /// <param name="request">Query Object</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Queried AccessPrivilegeGroups</returns>
    [HttpGet("/api/AccessPrivilegeGroups")]
    [HttpGet("/api/Partitions/{partitionId}/AccessPrivilegeGroups")]
    [HttpGet("/api/AccessPrivilegeGroups/ByPrivilege/{permission}")]
    [HttpGet("/api/AccessPrivilegeGroups/ByPrivilege/{permission}/{partitions}")]
    public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryAccessPrivilegeGroups([FromRoute] Permissions? permission = null, [FromRoute] int? partitionId = null, [FromRoute] string? partitions = null, [FromQuery] GenericPagedPartitionRequest<AccessPrivilegeGroup>? request = null, CancellationToken ct = default)
    {
        // The context is disposed when the action returns, so the query must run inside
        // DefaultPagedResponse, which is awaited before disposal.
        using var db = await GetDb();

        HCCustomSession session = await GetAdminSession();
        // A partition id in the route takes precedence, and the query-string PartitionId is used
        // only when the route gives none.
        partitionId ??= request.PartitionId;
        // Tags are loaded eagerly so that they are still filled in if the query is later pulled
        // into memory for tag filtering. The permission check always requires View, plus the
        // optional permission from the ByPrivilege routes.
        var query = db.AccessPrivilegeGroups.Include(a => a.Tags)
        .FilterActorByPermission(session!, Permissions.View_Access_Privilege_Groups, permission)
        .FilterSoftDeleted()
        .OptionalFilter(request.Filter);


        partitionId = partitionId ?? request.PartitionId;
        // The single partition id and the partitions list combine as AND. For example, partitionId
        // 3 with partitions "3,5" returns only partition 3.
        if (partitionId != null)
            query = query.Where(e => e.PartitionId == partitionId);
        if (partitions is not null)
        {
            // For example, "1,2,7" becomes 1, 2 and 7, and Contains below matches any of them. An
            // empty or non-numeric segment, such as the one a trailing comma leaves, makes
            // int.Parse throw.
            var parititonIds = partitions.Split(",").Select(e => int.Parse(e)).AsEnumerable();
            query = query.Where(e => parititonIds.Contains(e.PartitionId));
        }
        if (request.TagIds.Any())
        {
            // ToList runs the query built so far against the database, so TagFilter and the later
            // paging and sorting work in memory on every matching group. Without ToList the filter
            // would run as part of the database query instead.
            query = query.ToList().AsQueryable().TagFilter(request.TagIds, request.LogicalOperator);
        }
        // Name ascending is passed as the ordering to fall back on.
        var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(AccessPrivilegeGroup.Name)));
        return Ok(response);
    }

    /// <summary>
    /// Query Access Privilege Groups that a reader is assigned to
    /// </summary>
    /// <param name="ids">Access Privilege Groups that the reader is assigned to</param>
    /// <param name="request">Query Object</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Filtered AccessPrivilegeGroups</returns>
    [HttpGet("/api/AccessPrivilegeGroups/AssignedToReader/{ids}")]
    public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryAssignedAccessPrivilegeGroups([FromRoute] string ids, [FromQuery] GenericPagedRequest<AccessPrivilegeGroup>? request = null, CancellationToken ct = default)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        // The route value "4,9" yields ids 4 and 9, and any segment that is not an integer throws.
        // This endpoint and the NotAssignedToReader one use the same parsing.
        string[] subs = ids.Split(',');
        var idlist = subs.Select(int.Parse).ToArray();

        var query = db.AccessPrivilegeGroups
            .FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
            .FilterSoftDeleted()
            .Where(t => idlist.Contains(t.Id))
            .OptionalFilter(request.Filter);

        var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(AccessPrivilegeGroup.Name)));
        return Ok(response);
    }

    /// <summary>
    /// Query Access Privilege Groups that a reader is not assigned to
    /// </summary>
    /// <param name="ids">Access Privilege Groups that the reader is assigned to</param>
    /// <param name="request">Query Object</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Filtered AccessPrivilegeGroups</returns>
    [HttpGet("/api/AccessPrivilegeGroups/NotAssignedToReader/{ids}")]
    public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryUnAssignedAccessPrivilegeGroups([FromRoute] string ids, [FromQuery] GenericPagedRequest<AccessPrivilegeGroup>? request = null, CancellationToken ct = default)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        string[] subs = ids.Split(',');
        var idlist = subs.Select(int.Parse).ToArray();

        // This is the complement of the AssignedToReader query: the filters are the same but the
        // ids are excluded. Calling both with the same list splits the visible, non-deleted groups
        // into two sets that do not overlap.
        var query = db.AccessPrivilegeGroups
            .FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
            .FilterSoftDeleted()
            .Where(t => !idlist.Contains(t.Id))
            .OptionalFilter(request.Filter);

        var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, nameof(AccessPrivilegeGroup.Name)));
        return Ok(response);
    }

    /// <summary>
    /// Query available Floors by partitionId
    /// </summary>
    /// <param name="partitionId">Partition Id</param>
    /// <param name="request">Query Object</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Queried Floors</returns>
    [HttpGet("/api/AccessPrivilegeGroups/AvailableFloors/{partitionId}")]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public async Task<ActionResult<GenericPagedResponse<FloorInfo>>> QueryFloorsByPartition([FromRoute] int partitionId, [FromQuery] GenericPagedRequest<FloorInfo> request, CancellationToken ct = default)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        // The query starts from non-deleted elevators whose parent panel is not deleted and lies
        // in the partition. Access is checked by that panel's partition and the elevator id, with
        // ElevatorsView and View. The elevators are then flattened into their floors, deleted
        // floors are dropped, and each floor is projected to a FloorInfo that carries its
        // elevator's name and ids.
        var query = db.Elevators.FilterSoftDeleted().Where(e => e.ParentPanel.DeletedOn == null && e.ParentPanel.PartitionId == partitionId).FilterActorByPermission(session!, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.View_Access_Privilege_Groups).SelectMany(a => a.Floors).FilterSoftDeleted().OptionalFilter(request.Filter).Select(r => new FloorInfo { Name = r.Name, Id = r.Id, ParentPanelId = r.Parent.ParentPanelId, ParentName = r.Parent.Name, FloorNumber = r.FloorNumber, ElevatorId = r.Parent.Id });

        // Sorting is by elevator name and then by floor number. For example, elevator A floors 1
        // and 2 come before elevator B floor 1.
        var response = await DefaultPagedResponse(query, request, ct, new(OrderByDirection.ASC, nameof(FloorInfo.ParentName)), new(OrderByDirection.ASC, nameof(FloorInfo.FloorNumber)));

        return Ok(response);
    }

    /// <summary>
    /// Query assigned Floors by Access Privilege Group id
    /// </summary>
    /// <param name="id">Access Privilege Group Id</param>
    /// <param name="request">Query Object</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Queried Floors</returns>
    [HttpGet("/api/AccessPrivilegeGroups/{id}/Floors")]
    public async Task<ActionResult<GenericPagedResponse<FloorAssignmentInfo>>> QueryAssignedFloors([FromRoute] int id, [FromQuery] GenericPagedRequest<FloorAssignmentInfo> request, CancellationToken ct = default)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // The query walks the group's floor assignments and checks each one against the partition
        // and id of the floor's elevator. It then drops deleted floors and projects the rows.
        // Distinct merges only identical rows, so the same floor assigned with two different time
        // zones still appears twice.
        var query = db.AccessPrivilegeGroups.FilterSoftDeleted().Where(a => a.Id == id).SelectMany(a => a.FloorsAssigned).FilterActorByPermission(session!, e => e.Floor.Parent.ParentPanel.PartitionId, e => e.Floor.Parent.Id, Permissions.View_Elevators, Permissions.View_Access_Privilege_Groups).Where(e => e.Floor.DeletedOn == null).Select(a => new FloorAssignmentInfo { Id = a.FloorId, Name = a.Floor.Name, TimeZoneId = a.UserTimeZoneId, ParentName = a.Floor.Parent.Name, ParentPanelId = a.Floor.Parent.ParentPanelId, ElevatorId = a.Floor.Parent.Id }).Distinct();

        // Rows are ordered by elevator name, then by floor name.
        var response = await DefaultPagedResponse(query, request, ct, new(OrderByDirection.ASC, nameof(FloorAssignmentInfo.ParentName)), new(OrderByDirection.ASC, nameof(FloorAssignmentInfo.Name)));

        return Ok(response);
    }

    /// <summary>
    /// Query assigned Users by Access Privilege Group id
    /// </summary>
    /// <param name="id">Access Privilege Group Id</param>
    /// <param name="request">Query Object</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>Queried Users</returns>
    [HttpGet("/api/AccessPrivilegeGroups/{id}/Users")]
    public async Task<ActionResult<GenericPagedResponse<User>>> QueryAssignedUsers([FromRoute] int id, [FromQuery] GenericPagedRequest<User> request, CancellationToken ct = default)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // There are two permission passes: first the group itself needs UsersView, then each
        // membership row is checked by the group's partition and the user id with Edit and
        // UsersView. After that the rows become users, deleted users are dropped, and Distinct
        // removes repeats.
        var query = db.AccessPrivilegeGroups
            .FilterActorByPermission(session!, Permissions.View_Users)
            .FilterSoftDeleted()
            .Where(a => a.Id == id)
            .SelectMany(a => a.Users)
            .FilterActorByPermission(session!, e => e.AccessPrivilegeGroup.PartitionId, e => e.UserId, Permissions.Manage_Access_Privilege_Group_Membership, Permissions.View_Users)
            .Select(a => a.User)
            .FilterSoftDeleted()
            .OptionalFilter(request.Filter)
            .Distinct();

        // Users are sorted by first name, then by last name.
        var response = await DefaultPagedResponse(query, request, ct, new(OrderByDirection.ASC, nameof(Db.User.FirstName)), new(OrderByDirection.ASC, nameof(Db.User.LastName)));
        return Ok(response);
    }
}
