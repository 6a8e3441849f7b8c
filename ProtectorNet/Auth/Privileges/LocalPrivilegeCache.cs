/*
 * Keeps each administrator's privilege state in a per-process map keyed by tenant and
 * administrator, and answers partition and permission queries from it. Only AddOrUpdatePrivileges
 * creates entries; every read returns an empty result or false, and UpdatePrivileges does nothing,
 * when no entry exists. System administrators and global allows expand to every non-soft-deleted
 * partition of the tenant, read from the tenant database. UpdateAdmin reloads groups and
 * privileges from the database, refreshes an existing entry and then notifies the administrator's
 * realtime group.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.Auth.Privileges;

public class LocalPrivilegeCache : IPrivilegeCache
{
    /// <summary>
    /// Keyed by GetAdminKey; concurrent so lookups and GetOrAdd can run from parallel requests.
    /// </summary>
    private readonly ConcurrentDictionary<string, AdminPrivilegeCache> _cache;
    private readonly ITenantDatabaseLocator _databaseLocator;
    private readonly IRealtimeCommunicator _rtCommunicator;

    public LocalPrivilegeCache(
        ITenantDatabaseLocator databaseLocator,
        IRealtimeCommunicator rtCommunicator)
    {
        _cache = new ConcurrentDictionary<string, AdminPrivilegeCache>();
        _databaseLocator = databaseLocator;
        _rtCommunicator = rtCommunicator;
    }

    public async Task<IEnumerable<int>> GetPartitions(Guid tenantId, int administratorId)
    {
        // Get partitions having any sort of permission
        if (!_cache.TryGetValue(GetAdminKey(tenantId, administratorId), out var adminCache))
            return new List<int>();

        // System administrators skip privilege evaluation and see every partition.
        if (adminCache.SystemAdmin) return await GetPartitions(tenantId);

        // Deny entries are never consulted below, so this ordering only affects the order of the
        // returned partition list.
        var privileges = adminCache.GetPrivileges()
            .OrderByDescending(e => e.Priority);

        List<int> partitionAllow = new List<int>();
        bool globalAllow = false;
        foreach (var privilege in privileges)
        {
            // A partition-scoped allow contributes its partition for any permission.
            if (privilege.PartitionId is not null)
            {
                if (privilege.Allow)
                    partitionAllow.Add(privilege.PartitionId.Value);
            }
            else
            {
                // Only an unscoped privilege, with neither partition nor actor, can grant global
                // access; actor-scoped privileges without a partition are ignored.
                if (privilege.ActorId is null)
                {
                    if (privilege.Allow)
                        globalAllow = true;
                }
            }
        }

        // Allows on partitions 3 and 5 plus one global allow return all tenant partitions, not
        // just 3 and 5.
        if (globalAllow) return await GetPartitions(tenantId);
        return partitionAllow;
    }


    public async Task<IEnumerable<int>> GetPartitionsWithPermission(Guid tenantId, int administratorId,
        Permissions permission)
    {
        if (!_cache.TryGetValue(GetAdminKey(tenantId, administratorId), out var adminCache))
            return new List<int>();

        if (adminCache.SystemAdmin) return await GetPartitions(tenantId);

        var privileges = adminCache.GetPrivileges();
        var query = new PermissionResult(privileges, permission);
        // Global allow returns every partition minus explicit denies, so partitions 1, 2 and 3
        // with a deny on 2 yield 1 and 3.
        if (query.GlobalAllow) return (await GetPartitions(tenantId)).Except(query.PartitionDeny);
        // This filter does not look at the requested permission, so any actor-scoped allow with a
        // partition grants that partition.
        var actorPartitions = privileges.Where(e => e.Allow && e.ActorId is not null && e.PartitionId is not null)
            .Select(e => e.PartitionId!.Value);

        // Union drops partitions that appear in both sets.
        return query.PartitionAllow.Union(actorPartitions);
    }

    public bool CheckAdministratorActorPriviledges(Guid tenantId, int administratorId)
    {
        // Check if caller has any priviledge on Administrator actors
        if (!_cache.TryGetValue(GetAdminKey(tenantId, administratorId), out var adminCache))
            return false;

        if (adminCache.SystemAdmin) return true;

        var privileges = adminCache.GetPrivileges();
        var existing = privileges.Where(e =>
            e.PermissionId == Permissions.View_Administrators.ToString() ||
            e.PermissionId == Permissions.Add_Administrators.ToString() ||
            e.PermissionId == Permissions.Delete_Administrators.ToString()
        ).Where(e => e.ActorType == PermissionActor.Administrator && e.PartitionId == null).ToList();

        if (existing.Any()) return true;

        return false;
    }

    public IEnumerable<IPrivilege> GetPrivileges(Guid tenantId, int administratorId)
    {
        if (!_cache.TryGetValue(GetAdminKey(tenantId, administratorId), out var adminCache))
            return new List<IPrivilege>().AsEnumerable();

        return adminCache.GetPrivileges();
    }

    public IEnumerable<int> GetSecurityGroups(Guid tenantId, int administratorId)
    {
        if (!_cache.TryGetValue(GetAdminKey(tenantId, administratorId), out var adminCache))
            return new List<int>().AsEnumerable();

        return adminCache.GetSecurityGroups();
    }

    public IReadOnlyDictionary<Permissions, PermissionDetails> GetComputedPrivileges(Guid tenantId, int administratorId)
    {
        if (!_cache.TryGetValue(GetAdminKey(tenantId, administratorId), out var adminCache))
            return new Dictionary<Permissions, PermissionDetails>();

        return adminCache.GetComputedPrivileges();
    }

    public void AddOrUpdatePrivileges(Guid tenantId, int administratorId, bool systemAdmin,
        IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges)
    {
        // The first call creates the entry; later calls update the same object in place.
        var adminCache = _cache.GetOrAdd(GetAdminKey(tenantId, administratorId),
            _ => new AdminPrivilegeCache(tenantId, administratorId));

        adminCache.Update(systemAdmin, securityGroups, privileges);
    }

    public void UpdatePrivileges(Guid tenantId, int administratorId, bool? systemAdmin,
        IEnumerable<int> securityGroups, IEnumerable<IPrivilege> privileges)
    {
        // Only administrators already cached are refreshed; others stay uncached.
        if (!_cache.TryGetValue(GetAdminKey(tenantId, administratorId), out var adminCache))
            return;

        adminCache.Update(systemAdmin, securityGroups, privileges);
    }

    public async Task UpdateAdmin(Guid tenantId, int adminId)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // IDs of the administrator's security groups, excluding soft-deleted groups.
        var groups = await db.Administrators
            .AsNoTracking()
            .Where(e => e.Id == adminId)
            .SelectMany(e => e.SecurityGroups)
            .Select(e => e.SecurityGroup)
            .FilterSoftDeleted()
            .Select(e => e.Id)
            .ToListAsync();

        // Privileges assigned to the administrator directly or through any of those groups; EF
        // Core translates groups.Contains into an IN list.
        var privileges = await db.Privileges
            .AsNoTracking()
            .Where(e => (e.AdministratorId != null && e.AdministratorId == adminId) ||
                        (e.SecurityGroupId != null &&
                         groups.Contains(e.SecurityGroupId.Value)))
            .ToListAsync();

        // Passes null for systemAdmin, leaving that flag to AdminPrivilegeCache.Update.
        UpdatePrivileges(tenantId, adminId, null, groups, privileges);

        // Sent after the cache update, and even when no entry existed, so clients refetching
        // privileges read the new state.
        await _rtCommunicator.SendGroup(tenantId, $"direct::administrator::{adminId}", "privilegeUpdate");
    }

    private string GetAdminKey(Guid tenantId, int administratorId)
    {
        // For example, administrator 42 gets "<tenant guid>::42".
        return $"{tenantId}::{administratorId}";
    }

    private async Task<List<int>> GetPartitions(Guid tenantId)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);
        // Soft-deleted partitions are excluded from the full partition list.
        return await db.Partitions.FilterSoftDeleted().Select(e => e.Id).ToListAsync();
    }
}
