/*
 * Keeps one administrator's system-admin flag, security groups and raw privilege rows for a
 * tenant. It turns the rows into a per-permission table of global, partition and actor allow and
 * deny sets. Update replaces whichever inputs are supplied and recomputes the table under a lock,
 * and the getters read the current references under the same lock.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Auth.Privileges;

public class AdminPrivilegeCache
{
    public Guid TenantId { get; private set; }
    public int AdministratorId { get; private set; }
    public bool SystemAdmin { get; private set; }

    /// <summary>
    /// Both fields stay null until Update supplies a list.
    /// </summary>
    private IEnumerable<int> _securityGroups;
    private IEnumerable<IPrivilege> _privileges;

    private readonly object _lock = new object();

    private Dictionary<Permissions, PermissionDetails> _details = new Dictionary<Permissions, PermissionDetails>();


    public AdminPrivilegeCache(Guid tenantId, int administratorId)
    {
        TenantId = tenantId;
        AdministratorId = administratorId;
    }

    public IEnumerable<int> GetSecurityGroups()
    {
        lock (_lock)
        {
            return _securityGroups;
        }
    }

    public IEnumerable<IPrivilege> GetPrivileges()
    {
        lock (_lock)
        {
            return _privileges;
        }
    }

    public IReadOnlyDictionary<Permissions, PermissionDetails> GetComputedPrivileges()
    {
        lock (_lock)
        {
            return _details;
        }
    }

    /// <summary>
    /// Rebuilds the table from scratch, so a permission absent from the latest rows has no entry.
    /// It needs _privileges set, since OrderByDescending throws while it is null. Rows are visited
    /// from the highest priority down, and a deny gathered earlier blocks a matching allow that
    /// comes later.
    /// </summary>
    protected void Process()
    {
        _details = new Dictionary<Permissions, PermissionDetails>();

        // Higher priority overrides the lower
        foreach (var p in _privileges.OrderByDescending(e => e.Priority))
        {
            // Rows whose PermissionId is not a Permissions member are ignored.
            if (!Enum.TryParse<Permissions>(p.PermissionId, out var permission))
                continue;

            var perm = _details.GetValueOrDefault(permission);
            if (perm == null)
            {
                perm = new PermissionDetails();
                _details.Add(permission, perm);
            }
            // Deny specific actor or partition
            if (p.ActorId.HasValue && !p.Allow)
            {
                // A deny row with an actor counts as an actor deny even when it also names a
                // partition.
                perm.ActorDeny.Add(p.ActorId.Value);
            }
            else if (p.PartitionId.HasValue && !p.Allow)
            {
                perm.PartitionDeny.Add(p.PartitionId.Value);
            }
            // Allow specific actor
            else if (p.ActorId.HasValue && p.Allow)
            {
                // An actor allow is dropped if its partition or actor was already denied. Example:
                // a partition 4 deny at priority 5 drops an actor allow in partition 4 at priority
                // 2.
                if (p.PartitionId.HasValue && perm.PartitionDeny.Contains(p.PartitionId.Value))
                    continue;
                if (!perm.ActorDeny.Contains(p.ActorId.Value))
                    perm.ActorAllow.Add(p.ActorId.Value);
            }
            // Allow partition
            else if (p.PartitionId.HasValue && p.Allow)
            {
                if (!perm.PartitionDeny.Contains(p.PartitionId.Value))
                    perm.PartitionAllow.Add(p.PartitionId.Value);
            }
            else if (!p.PartitionId.HasValue && !p.ActorId.HasValue)
            {
                // Only the first, highest-priority global row counts: a priority 3 row with Allow
                // false followed by a priority 2 row with Allow true leaves AllowGlobal false.
                if (!perm.AllowGlobal.HasValue)
                    perm.AllowGlobal = p.Allow;
            }
        }
    }

    /// <summary>
    /// A null argument keeps the previous value, so callers can refresh one part alone; Process
    /// still runs on every call, even when all three are null.
    /// </summary>
    public void Update(bool? systemAdmin, IEnumerable<int>? securityGroups, IEnumerable<IPrivilege>? privileges)
    {
        lock (_lock)
        {
            if (systemAdmin.HasValue)
                SystemAdmin = systemAdmin.Value;

            if (securityGroups != null)
                _securityGroups = securityGroups;
            if (privileges != null)
                _privileges = privileges;
              
                
            Process();
        }
    }
}
