/*
 * Serves the HTTP endpoints that list, read, create, update, soft-delete and change the members
 * and privileges of security groups in the tenant database reached through the base class. Every
 * action first gets the database context and the admin session from the base class, then narrows
 * queries with FilterSoftDeleted and, where visibility depends on the caller, with
 * FilterGlobalByPermission against that session. Each action that writes, except privilege
 * replacement, records an admin activity on the same context before SaveChangesAsync, so the entry
 * is saved together with the change. Adding or removing a member and replacing privileges refresh
 * the privilege cache for the affected administrators after saving. ParsePrivileges turns the
 * nested permission-to-partition request map into Privilege rows for both group creation and
 * privilege replacement.
 */
using System.Diagnostics.CodeAnalysis;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ModelBinder;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.WebServices.AdministratorService;

namespace ProtectorNet.WebAPI.Controllers.SecurityGroupService;

/// <summary>
/// Both cookie and API-key schemes are accepted here. The per-action attributes then require
/// ManageSecurityGroups partition access for the reads and sys-admin rights for every write.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public class SecurityGroupService : SydeRo
{
    /// <summary>
    /// All dependencies go straight to the base class, and this controller keeps no state of its
    /// own between requests.
    /// </summary>
    public SecurityGroupService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    }

    [RequiresAccessToAnyPartition(Permissions.ManageSecurityGroups)]
    [HttpGet("/api/SecurityGroups")]
    public async Task<IActionResult> QuerySecurityGroups([FromQuery] GenericPagedRequest<SecurityGroup> request, CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // Soft-deleted groups are dropped and the session's ManageSecurityGroups rights limit the
        // visible groups before any client filter is applied.
        var query = db.SecurityGroups
            .FilterSoftDeleted()
            .FilterGlobalByPermission(session, Permissions.ManageSecurityGroups);

        // The optional client filter only narrows the query that is already limited by permission,
        // so a filter cannot widen what the caller sees.
        query = query.OptionalFilter(request.Filter);

        // Ascending Name is passed as the default ordering for the paged response.
        return Ok(await DefaultPagedResponse(query, request, ct, [new OrderByDefinition(OrderByDirection.Ascending, nameof(SecurityGroup.Name))]));
    }

    /// <summary>
    /// Find a Security Group
    /// </summary>
    /// <param name="id"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    [RequiresAccessToAnyPartition(Permissions.ManageSecurityGroups)]
    [HttpGet("/api/SecurityGroups/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<SecurityGroup>>> FindSecurityGroup([FromRoute]int id, CancellationToken ct = default)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // Administrators are included so that the returned group carries its membership rows.
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators)
            .FilterSoftDeleted()
            .FilterGlobalByPermission(session, Permissions.ManageSecurityGroups)
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync(ct);

        // A missing id, a soft-deleted group and a group outside the caller's permission all end
        // in the same 404, so the response does not reveal which case applied.
        if (securityGroup == null)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        return Ok(new GenericFindResponse<SecurityGroup>(securityGroup));
    }

    /// <summary>
    /// Find The Privileges assigned to this group
    /// </summary>
    /// <param name="id"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    [RequiresAccessToAnyPartition(Permissions.ManageSecurityGroups)]
    [HttpGet("/api/SecurityGroups/{Id}/Privileges")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<FindSecurityGroupPrivileges>> FindSecurityGroupPrivileges([FromRoute]int id, CancellationToken ct = default)
    {
        var session = await GetAdminSession();
        var db = await GetDb();
        // AnyAsync checks existence without loading the entity. It uses the same permission filter
        // as FindSecurityGroup, so a group the caller cannot see returns 404 before any privilege
        // is read.
        var groupExists = await db.SecurityGroups
            .FilterSoftDeleted()
            .FilterGlobalByPermission(session, Permissions.ManageSecurityGroups)
            .Where(e => e.Id == id)
            .AnyAsync(ct);

        if (!groupExists)
        {
            return ReturnNotFoundError(nameof(id), id);
        }

        // Rows are read in descending Priority, and the per-permission lists below keep that order
        // because rows are appended as they are iterated.
        var privileges = await db.Privileges.Where(e => e.SecurityGroupId != null && e.SecurityGroupId == id)
            .OrderByDescending(e => e.Priority)
            .ToListAsync();

        var privilegeResult = new Dictionary<Permissions, List<PrivilegeInfo>>();
        foreach (var privilege in privileges)
        {
            // A row whose PermissionId string does not parse to a Permissions value is skipped and
            // left out of the response.
            if(!Enum.TryParse(privilege.PermissionId, out Permissions permission))
            {
                continue;
            }

            // The first row for a permission creates its list. For example, an allow for
            // permission X on partition 3 followed by a deny for X on partition 5 yields one key X
            // with those two entries in that order.
            if(!privilegeResult.TryGetValue(permission, out var privList))
            {
                privList = [];
                privilegeResult.Add(permission, privList);
            }

            privList.Add(new PrivilegeInfo()
            {
                Allow = privilege.Allow,
                ActorId = privilege.ActorId,
                PartitionId = privilege.PartitionId,
                SecurityGroupId = privilege.SecurityGroupId
            });
        }

        return new FindSecurityGroupPrivileges() { Privileges = privilegeResult };
    }

    /// <summary>
    /// Create a new Security Group
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [RequiresSysAdmin]
    [HttpPost("/api/SecurityGroups")]
    public async Task<ActionResult<GenericAddResponse>> AddSecurityGroup([FromBody]AddSecurityGroup request)
    {
        // An invalid request body returns the prepared error before the database is touched.
        if(!ValidateModelState(out var ptr))
        {
            return ptr;
        }

        var db = await GetDb();
        var session = await GetAdminSession();
        // Only the ids of non-deleted administrators whom the session may manage under
        // ManageAdmins are fetched, and only when they were requested.
        var administrators = await db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.ManageAdmins).Where(e => request.Members.Contains(e.Id)).Select(e => e.Id).ToListAsync();
        // Any requested member missing from that set fails the whole request and nothing is saved.
        // For example, Members [4,7] with only 4 visible returns 404. A duplicate such as [4,4]
        // passes and creates one membership, because 4 comes back once.
        if(request.Members.Any(e => !administrators.Contains(e)))
        {
            return ReturnNotFoundError("Members", request.Members);
        }

        // CustomerId is taken from the session rather than from the request, and CreatedOn is
        // stamped in UTC.
        var result = new SecurityGroup()
        {
            Name = request.Name,
            Description = request.Description,
            CustomerId = session.CustomerId,
            CreatedOn = DateTime.UtcNow,
            Administrators = administrators.Select(e => new SecurityGroupAdministrator() { AdministratorId = e }).ToList()
        };

        // Privileges are built against the new, still unsaved group object, so they are added with
        // it in the same save.
        result.Privileges = ParsePrivileges(result, request.Privileges);

        db.SecurityGroups.Add(result);

        // The activity is created before SaveChangesAsync, so it is written in the same save as
        // the group.
        _adminActivityFactory.Create(db, result, ActivityType.Added);

        await db.SaveChangesAsync();

        // The Id is read after saving, when EF has filled in the database-generated key.
        return new OkObjectResult(new GenericAddResponse { Id = result.Id }); 
    }

    /// <summary>
    /// Update an Existing Security Group
    /// </summary>
    /// <param name="id"></param>
    /// <param name="request"></param>
    /// <returns></returns>
    [RequiresSysAdmin]
    [HttpPut("/api/SecurityGroups/{Id}")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateSecurityGroup([FromRoute]int id, [FromBody]GenericUpdateRequest request)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var securityGroup = await db.SecurityGroups.FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (securityGroup == null)
        {
            return ReturnNotFoundError("id", id);
        }

        // Bind applies the requested property changes to the tracked entity, and nothing is
        // persisted until the save below.
        await securityGroup.Bind(request.Properties, db);

        _adminActivityFactory.Create(db, securityGroup, ActivityType.Updated);

        // SaveChangesAsync returns the number of state entries written, and that number is passed
        // back to the caller.
        var changes = await db.SaveChangesAsync();

        return new GenericUpdateResponse(id, changes);
    }

    /// <summary>
    /// Add a specified admin to the group if it doesn't already exist.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="administratorId"></param>
    /// <returns></returns>
    [RequiresSysAdmin]
    [HttpPut("/api/SecurityGroups/{Id}/Administrators/{AdministratorId}")]
    public async Task<ActionResult<GenericUpdateResponse>> AddAdminToGroup([FromRoute]int id, [FromRoute]int administratorId)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // The membership collection must be loaded for the duplicate check and for the Add below.
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if(securityGroup == null)
        {
            return ReturnNotFoundError("id", id);
        }

        //Can only add Administrators with manage permission to the group
        var administrator = await db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.ManageAdmins).Where(e => e.Id == administratorId).FirstOrDefaultAsync();
        if (administrator == null)
        {
            return ReturnNotFoundError("administratorId", administratorId);
        }

        // An existing membership returns zero changes without writing an activity or touching the
        // cache, so repeating the PUT has no further effect.
        if(securityGroup.Administrators.Any(e => e.AdministratorId == administrator.Id))
        {
            //Administrator Already exists.
            return new GenericUpdateResponse(id, 0);
        }

        securityGroup.Administrators.Add(new SecurityGroupAdministrator()
        {
            AdministratorId = administrator.Id
        });

        // The activity records both the group and the added administrator.
        _adminActivityFactory.Create(db, securityGroup, ActivityType.AddedChildToTarget, administrator);

        // Saving comes before the cache refresh, so a failed save throws before the cache is
        // changed.
        var response = new GenericUpdateResponse(id, await db.SaveChangesAsync());
        // Only this administrator's cache entry is refreshed, since only their membership changed.
        await _privilegeCache.UpdateAdmin(session.TenantId, administrator.Id);
        return response;
    }

    /// <summary>
    /// Update Privileges assigned to the security group
    /// </summary>
    /// <param name="id"></param>
    /// <param name="request"></param>
    /// <returns></returns>
    [RequiresSysAdmin]
    [HttpPut("/api/SecurityGroups/{Id}/Privileges")]
    public async Task<IActionResult> UpdateSecurityGroupPrivileges([FromRoute]int id, [FromBody] UpdateAdministratorPrivileges request)
    {
        var session = await GetAdminSession();
        var db = await GetDb();
        // Members are loaded so that each member's cache entry can be refreshed after the commit.
        var securityGroup = await db.SecurityGroups
            .Include(e => e.Administrators)
            .FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();

        if (securityGroup == null)
        {
            return ReturnNotFoundError("id", id);
        }        

        // The bulk delete runs directly in the database, outside the change tracker. Disposing the
        // transaction without a commit rolls that delete back if the insert or save throws.
        using var transaction = db.Database.BeginTransaction();

        try
        {
            // Every existing privilege row of the group is removed, so the request replaces the
            // full set. An empty request leaves the group with none.
            await db.Privileges.Where(e => e.SecurityGroupId == id).DeleteFromQueryAsync();
            db.Privileges.AddRange(ParsePrivileges(securityGroup, request.Privileges));
            await db.SaveChangesAsync();
            await transaction.CommitAsync();

            //Update Cache
            foreach(var admin in securityGroup.Administrators)
            {
                await _privilegeCache.UpdateAdmin(session.TenantId, admin.AdministratorId);
            }

            // The response carries the group entity, not the privileges just written.
            return Ok(new GenericFindResponse<SecurityGroup>(securityGroup));
        }
        catch(Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Delete an existing security group
    /// </summary>
    /// <param name="id">Id of the Security Group</param>
    /// <returns></returns>
    [RequiresSysAdmin]
    [HttpDelete("/api/SecurityGroups/{Id}")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteSecurityGroup([FromRoute]int id)
    {
        var session = await GetAdminSession();
        var db = await GetDb();
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if(securityGroup == null)
        {
            return ReturnNotFoundError("id", id);
        }

        // Deletion only stamps DeletedOn and keeps the row. FilterSoftDeleted in the other actions
        // then hides the group from them.
        securityGroup.DeletedOn = DateTime.UtcNow;
        _adminActivityFactory.Create(db, securityGroup, ActivityType.Deleted);
        await db.SaveChangesAsync();
        return Ok(new GenericDeleteResponse(id));
    }

    /// <summary>
    /// Remove a specified admin from the group
    /// </summary>
    /// <param name="id">Security Group id</param>
    /// <param name="administratorId">Administrator Id</param>
    /// <returns></returns>
    [RequiresSysAdmin]
    [HttpDelete("/api/SecurityGroups/{Id}/Administrators/{AdministratorId}")]
    public async Task<ActionResult<GenericUpdateResponse>> RemoveAdminFromGroup([FromRoute]int id, [FromRoute]int administratorId)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        var securityGroup = await db.SecurityGroups.Include(e => e.Administrators).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
        if (securityGroup == null)
        {
            return ReturnNotFoundError("id", id);
        }

        //Can only interact with administrators that we have rights to manage
        var administrator = await db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.ManageAdmins).Where(e => e.Id == administratorId).FirstOrDefaultAsync();
        if (administrator == null)
        {
            return ReturnNotFoundError("administratorId", administratorId);
        }

        // An administrator who is not a member returns zero changes, with no activity and no cache
        // refresh.
        var association = securityGroup.Administrators.FirstOrDefault(e => e.AdministratorId == administrator.Id);
        if(association == null)
        {
            return new GenericUpdateResponse(id, 0);
        }

        // Removing the join entry from the tracked collection lets the save delete that
        // membership, and the activity records the removed administrator.
        securityGroup.Administrators.Remove(association);_adminActivityFactory.Create(db, securityGroup, ActivityType.RemovedChildFromTarget, administrator);
        var removeChangeResult = await db.SaveChangesAsync();
        // The cache is refreshed after the save, so it follows the saved membership.
        await _privilegeCache.UpdateAdmin(session.TenantId, administrator.Id);
        return new GenericUpdateResponse(id, removeChangeResult);
    }

    /// <summary>
    /// Parse Privileges to create a list of Privilege object
    /// </summary>
    /// <param name="securityGroup"></param>
    /// <param name="privileges"></param>
    /// <returns></returns>
    private Privilege[] ParsePrivileges(SecurityGroup securityGroup, Dictionary<Permissions, Dictionary<int, PermissionPrivilege>> privileges)
    {
        var results = new List<Privilege>();
        foreach(var privilege in privileges)
        {
            foreach(var partition in privilege.Value)
            {
                //Is Global Privilege
                if(partition.Key == 0)
                {
                    // Partition key 0 means global. Only All and Deny produce a row there, and
                    // `continue` keeps other modes at key 0 from reaching the partition switch and
                    // adding nothing.
                    switch(partition.Value.Mode)
                    {
                        case PrivilegeMode.All:
                            results.Add(Privilege.GlobalAllow(privilege.Key, securityGroup));
                            break;
                        case PrivilegeMode.Deny:
                            results.Add(Privilege.GlobalDeny(privilege.Key, securityGroup));
                            break;
                    }

                    continue;
                }

                // Each partition entry becomes allow and deny rows scoped to that partition and,
                // for actor-based modes, to each listed actor.
                switch(partition.Value.Mode)
                {
                    case PrivilegeMode.All:
                        results.Add(Privilege.PartitionAllow(privilege.Key, securityGroup, partition.Key));
                        break;
                    case PrivilegeMode.Include:
                        // Include grants only the listed actors, one allow row each, with no
                        // partition-wide row.
                        foreach(var actorId in partition.Value.Actors)
                        {
                            results.Add(Privilege.ActorAllow(privilege.Key, securityGroup, partition.Key, actorId));
                        }
                        break;
                    case PrivilegeMode.Exclude:
                        foreach (var actorId in partition.Value.Actors)
                        {
                            results.Add(Privilege.ActorDeny(privilege.Key, securityGroup, partition.Key, actorId));
                        }
                        break;
                    // Except grants the whole partition and then denies each listed actor. For
                    // example, partition 5 with actors [10,11] gives three rows: a partition allow
                    // plus two actor denies.
                    case PrivilegeMode.Except:
                        results.Add(Privilege.PartitionAllow(privilege.Key, securityGroup, partition.Key));
                        foreach(var actorId in partition.Value.Actors)
                        {
                            results.Add(Privilege.ActorDeny(privilege.Key, securityGroup, partition.Key, actorId));
                        }
                        break;
                    case PrivilegeMode.Deny:
                        results.Add(Privilege.PartitionDeny(privilege.Key, securityGroup, partition.Key));
                        break;
                }
            }
        }

        // Modes not handled in the switches add no rows, and an empty map returns an empty array.
        return results.ToArray();
    }
}
