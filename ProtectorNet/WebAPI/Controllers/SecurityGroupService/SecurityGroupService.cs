/*
 * Serves HTTP endpoints that list, read, create, edit and soft-delete security groups, change
 * their membership and replace their permission grants. Each action opens the tenant database and
 * the admin session, then loads the group through FilterSoftDeleted so rows stamped with DeletedOn
 * are treated as missing. Every write records an admin activity entry on the same context before
 * SaveChangesAsync, so the entry is saved in that same call. Privilege requests are flattened by
 * ParsePrivileges into Privilege rows. After a privilege replacement the cached privileges of
 * every member are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.AdministratorService;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;

namespace ProtectorNet.WebAPI.Controllers.SecurityGroupService;

/// <summary>
/// A request authenticated by any one of the three listed schemes is accepted.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class SecurityGroupService : SydeRo
{
    /// <summary>
    /// Dependencies are only forwarded to the base class, which supplies the _adminActivityFactory
    /// and _privilegeCache used by the actions below.
    /// </summary>
    public SecurityGroupService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    }

    /// <summary>
    /// Both routes bind to this action; on the plain route no permission segment exists, so
    /// permission is null when passed to FilterGlobalByPermission.
    /// </summary>
    [HttpGet("/api/SecurityGroups")]
    [HttpGet("/api/SecurityGroups/ByPrivilege/{permission}")]
    public async Task<IActionResult> QuerySecurityGroups([FromQuery] GenericPagedRequest<SecurityGroup> request, [FromRoute] Permissions? permission, CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // The query is only composed here; it is executed by DefaultPagedResponse, which applies
        // paging from request.
        var query = db.SecurityGroups.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.View_SecurityGroups, permission).OptionalFilter(request.Filter);
        // Name ascending is handed over as the default ordering for the paged result.
        return new OkObjectResult(await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(SecurityGroup.Name))));
    }

    [RequiresAccessToAnyPartition(Permissions.View_SecurityGroups)]
    [HttpGet("/api/SecurityGroups/{id}")]
    [HttpGet("/api/SecurityGroups/{id}/ByPrivilege/{permission}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<SecurityGroup>>> FindSecurityGroup([FromRoute] int id, [FromRoute] Permissions? permission, CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Members are included so the returned group carries its administrator links; a group that
        // is unknown, soft-deleted or filtered out by permission all end as null and a 404.
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.View_SecurityGroups, permission).Where(e => e.Id == id).FirstOrDefaultAsync(ct);
        if (securityGroup == null)
            return ReturnNotFoundError(nameof(id), id);
        return new OkObjectResult(new GenericFindResponse<SecurityGroup>(securityGroup));
    }

    [RequiresAccessToAnyPartition(Permissions.View_SecurityGroups)]
    [HttpGet("/api/SecurityGroups/{id}/Privileges")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<FindSecurityGroupPrivileges>> FindSecurityGroupPrivileges([FromRoute] int id, CancellationToken ct = default)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        // Rows come back highest Priority first, and that order is kept inside each permission's
        // list. This query does not check that the group exists, so an unknown id yields an empty
        // Privileges map rather than a 404.
        var privileges = await db.Privileges.Where(e => e.SecurityGroupId != null && e.SecurityGroupId.Value == id).OrderByDescending(e => e.Priority).ToListAsync();
        var privilegeResult = new Dictionary<Permissions, List<PrivilegeInfo>>();
        foreach (var privilege in privileges)
        {
            // PermissionId is stored as a string; a row whose value does not parse to a
            // Permissions member is skipped and never reaches the response.
            if (!Enum.TryParse(privilege.PermissionId, out Permissions permission))
                continue;
            // Rows are grouped by permission, creating the list the first time a permission is
            // seen.
            if (!privilegeResult.TryGetValue(permission, out var privList))
            {
                privList = new List<PrivilegeInfo>();
                privilegeResult.Add(permission, privList);
            }
            privList.Add(new PrivilegeInfo
            {
                Allow = privilege.Allow,
                ActorId = privilege.ActorId,
                PartitionId = privilege.PartitionId,
                SecurityGroupId = privilege.SecurityGroupId
            });
        }
        return new FindSecurityGroupPrivileges
        {
            Privileges = privilegeResult
        };
    }

    [RequiresSysAdmin]
    [HttpPost("/api/SecurityGroups")]
    public async Task<ActionResult<GenericAddResponse>> AddSecurityGroup([FromBody] AddSecurityGroup request)
    {
        ActionResult modelStateActionResult = null;
        // ValidateModelState fills modelStateActionResult through the out argument and returns
        // false when the body is invalid, so that result is returned as is.
        if (!ValidateModelState(out modelStateActionResult))
            return modelStateActionResult;
        using var db = await GetDb();
        var session = await GetAdminSession();
        // Only requested ids that exist, are not soft-deleted and are visible to the session under
        // ViewAdministratorsSettings survive. Duplicates collapse: Members [3, 3] yields
        // administrators [3] and a single membership row.
        var administrators = await db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.View_Administrators).Where(e => request.Members.Contains(e.Id)).Select(e => e.Id).ToListAsync();
        // Any requested id missing from the visible set rejects the whole request. Example:
        // Members [3, 7] with 7 soft-deleted gives administrators [3], so 7 fails this check and
        // nothing is saved.
        if (request.Members.Any(e => !administrators.Contains(e)))
            return ReturnNotFoundError(nameof(request.Members), request.Members);
        var securityGroup = new SecurityGroup
        {
            Name = request.Name,
            Description = request.Description,
            CustomerId = session.CustomerId,
            CreatedOn = DateTime.UtcNow,
            Administrators = administrators.Select(e => new SecurityGroupAdministrator
            {
                AdministratorId = e
            }).ToList()
        };
        // The group has no database id until SaveChangesAsync, so the privilege factories receive
        // the entity itself and the group is built first.
        securityGroup.Privileges = ParsePrivileges(securityGroup, request.Privileges);
        db.SecurityGroups.Add(securityGroup);
        _adminActivityFactory.Create(db, securityGroup, ActivityType.Added);
        await db.SaveChangesAsync();
        // Id is read after the save, once the database has assigned it.
        return new OkObjectResult(new GenericAddResponse
        {
            Id = securityGroup.Id
        });
    }

    [RequiresSysAdmin]
    [HttpPut("/api/SecurityGroups/{id}")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateSecurityGroup([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var securityGroup = await db.SecurityGroups.FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (securityGroup == null)
            return ReturnNotFoundError(nameof(id), id);

        // Bind applies request.Properties to the tracked group; SaveChangesAsync then writes
        // whatever it changed, and the count it returns is reported back.
        await ModelBinder.ModelBinder.Bind(securityGroup, request.Properties, db);
        _adminActivityFactory.Create(db, securityGroup, ActivityType.Modified);
        var changeCount = await db.SaveChangesAsync();
        return new GenericUpdateResponse(id, changeCount);
    }

    [RequiresSysAdmin]
    [HttpPut("/api/SecurityGroups/{id}/Administrators/{administratorId}")]
    public async Task<ActionResult<GenericUpdateResponse>> AddAdminToGroup([FromRoute] int id, [FromRoute] int administratorId)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (securityGroup == null)
            return ReturnNotFoundError(nameof(id), id);
        var administrator = await db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.View_Administrators).Where(e => e.Id == administratorId).FirstOrDefaultAsync();
        if (administrator == null)
            return ReturnNotFoundError(nameof(administratorId), administratorId);
        // Adding an existing member is a no-op: zero changes are reported and no activity entry is
        // written.
        if (securityGroup.Administrators.Any(e => e.AdministratorId == administrator.Id))
            return new GenericUpdateResponse(id, 0);
        securityGroup.Administrators.Add(new SecurityGroupAdministrator
        {
            AdministratorId = administrator.Id
        });
        // The activity entry names the added administrator as the actor of the change.
        _adminActivityFactory.Create(db, securityGroup, ActivityType.ModifiedChild, administrator);
        var saveChangeResult = await db.SaveChangesAsync();
        await _privilegeCache.UpdateAdmin(session.TenantId, administrator.Id);
        return new GenericUpdateResponse(id, saveChangeResult);
    }

    [RequiresSysAdmin]
    [HttpPut("/api/SecurityGroups/{id}/Privileges")]
    public async Task<IActionResult> UpdateSecurityGroupPrivileges([FromRoute] int id, [FromBody] UpdateAdministratorPrivileges request)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (securityGroup == null)
            return ReturnNotFoundError(nameof(id), id);

        //Group ops
        using var transaction = db.Database.BeginTransaction();
        // Replace semantics: every existing grant of the group is deleted with a bulk query that
        // bypasses the change tracker, then the request's grants are inserted. An empty request
        // therefore removes all grants. Because both steps run inside the transaction, a failure
        // before CommitAsync leaves the old rows in place when the transaction is disposed without
        // commit.
        await db.Privileges.Where(e => e.SecurityGroupId == id).ExecuteDeleteAsync();
        db.Privileges.AddRange(ParsePrivileges(securityGroup, request.Privileges));
        await db.SaveChangesAsync();

        await transaction.CommitAsync();
        // Caches are rebuilt only after commit so they read the new rows; the member list comes
        // from the Include on the earlier lookup.
        foreach (var admin in securityGroup.Administrators)
            await _privilegeCache.UpdateAdmin(session.TenantId, admin.AdministratorId);

        return Ok(new GenericFindResponse<SecurityGroup>(securityGroup));
    }

    [RequiresSysAdmin]
    [HttpDelete("/api/SecurityGroups/{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteSecurityGroup([FromRoute] int id)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (securityGroup == null)
            return ReturnNotFoundError(nameof(id), id);

        // Deletion is a soft delete: the row, its members and its grants stay, and later lookups
        // through FilterSoftDeleted return 404 for this id.
        securityGroup.DeletedOn = DateTime.UtcNow;
        _adminActivityFactory.Create(db, securityGroup, ActivityType.Deleted);
        await db.SaveChangesAsync();
        return Ok(new GenericDeleteResponse(id));
    }

    [RequiresSysAdmin]
    [HttpDelete("/api/SecurityGroups/{id}/Administrators/{administratorId}")]
    public async Task<ActionResult<GenericUpdateResponse>> RemoveAdminFromGroup([FromRoute] int id, [FromRoute] int administratorId)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (securityGroup == null)
            return ReturnNotFoundError(nameof(id), id);
        var administrator = await db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.View_Administrators).Where(e => e.Id == administratorId).FirstOrDefaultAsync();
        if (administrator == null)
            return ReturnNotFoundError(nameof(administratorId), administratorId);
        // An administrator who is not a member results in zero changes, and nothing is logged.
        var association = securityGroup.Administrators.FirstOrDefault(e => e.AdministratorId == administrator.Id);
        if (association == null)
            return new GenericUpdateResponse(id, 0);
        // Removing the link from the tracked collection is what SaveChangesAsync persists for the
        // membership.
        securityGroup.Administrators.Remove(association);
        _adminActivityFactory.Create(db, securityGroup, ActivityType.ModifiedChild, administrator);
        var removeChangeResult = await db.SaveChangesAsync();
        await _privilegeCache.UpdateAdmin(session.TenantId, administrator.Id);
        return new GenericUpdateResponse(id, removeChangeResult);
    }
    /// <summary>
    /// Flattens a request keyed by permission, then by partition id, into Privilege rows, where
    /// partition key 0 means a grant across all partitions. Example: {P: {0: All, 5: Except [11,
    /// 12]}} yields GlobalAllow(P), PartitionAllow(P, 5), ActorDeny(P, 5, 11) and ActorDeny(P, 5,
    /// 12), four rows.
    /// </summary>
    private Privilege[] ParsePrivileges(SecurityGroup securityGroup, Dictionary<Permissions, Dictionary<int, PermissionPrivilege>> privileges)
    {
        var parsedPrivileges = new List<Privilege>();
        foreach (var perm in privileges)
        {
            foreach (var part in perm.Value)
            {
                // At key 0 only All and Deny produce a row; any other mode there produces nothing.
                if (part.Key == 0)
                {
                    switch (part.Value.Mode)
                    {
                        case PrivilegeMode.All:
                            parsedPrivileges.Add(Privilege.GlobalAllow(perm.Key, securityGroup));
                            break;
                        case PrivilegeMode.Deny:
                            parsedPrivileges.Add(Privilege.GlobalDeny(perm.Key, securityGroup));
                            break;
                    }
                    // continue keeps key 0 out of the per-partition switch below.
                    continue;
                }

                switch (part.Value.Mode)
                {
                    case PrivilegeMode.All:
                        parsedPrivileges.Add(Privilege.PartitionAllow(perm.Key, securityGroup, part.Key));
                        break;
                    // Include and Exclude emit one row per listed actor, so an empty Actors list
                    // produces no row for that partition.
                    case PrivilegeMode.Include:
                        foreach (var actorId in part.Value.Actors)
                            parsedPrivileges.Add(Privilege.ActorAllow(perm.Key, securityGroup, part.Key, actorId));
                        break;
                    case PrivilegeMode.Exclude:
                        foreach (var actorId in part.Value.Actors)
                            parsedPrivileges.Add(Privilege.ActorDeny(perm.Key, securityGroup, part.Key, actorId));
                        break;
                    // Except combines a partition-wide allow with a deny row for each listed
                    // actor.
                    case PrivilegeMode.Except:
                        parsedPrivileges.Add(Privilege.PartitionAllow(perm.Key, securityGroup, part.Key));
                        foreach (var actorId in part.Value.Actors)
                            parsedPrivileges.Add(Privilege.ActorDeny(perm.Key, securityGroup, part.Key, actorId));
                        break;
                    case PrivilegeMode.Deny:
                        parsedPrivileges.Add(Privilege.PartitionDeny(perm.Key, securityGroup, part.Key));
                        break;
                }
            }
        }
        return parsedPrivileges.ToArray();
    }
}
