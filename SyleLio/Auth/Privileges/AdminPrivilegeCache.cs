using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Auth.Privileges;

/// <summary>
/// Holds one administrator's privileges within a tenant and the per-permission details computed
/// from them. Reads and updates share one lock.
/// </summary>
public class AdminPrivilegeCache
{
    private readonly object _lock = new();

    private IEnumerable<int>? _securityGroups;
    private IEnumerable<IPrivilege>? _privileges;

    private Dictionary<Permissions, PermissionDetails> _details = new();

    public Guid TenantId { get; private set; }
    public int AdministratorId { get; private set; }
    public bool SystemAdmin { get; private set; }

    public AdminPrivilegeCache(Guid tenantId, int administratorId)
    {
        TenantId = tenantId;
        AdministratorId = administratorId;
    }

    public IEnumerable<int> GetSecurityGroups()
    {
        lock (_lock)
            return _securityGroups;
    }

    public IEnumerable<IPrivilege> GetPrivileges()
    {
        lock (_lock)
            return _privileges;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy; a later Update builds a new one and leaves this one as is.
    /// </summary>
    public IReadOnlyDictionary<Permissions, PermissionDetails> GetComputedPrivileges()
    {
        lock (_lock)
            return _details;
    }

    /// <summary>
    /// Rebuilds the details from scratch and throws if privileges has never been supplied. Callers
    /// must already hold _lock.
    /// </summary>
    protected void Process()
    {
        _details = new();

        // Rules are processed from the highest Priority down, so the first rule seen for a
        // permission wins. Each deny is recorded before any lower-priority allow that it blocks.
        foreach (var priv in _privileges.OrderByDescending(e => e.Priority))
        {
            // Permission ids that do not parse as a Permissions member are ignored.
            if (!Enum.TryParse <Permissions>(priv.PermissionId, out var per))
            {
                continue;
            }

            if (!_details.TryGetValue(per, out var data))
            {
                data = new PermissionDetails();
                _details.Add(per, data);
            }

            if (priv.ActorId.HasValue && !priv.Allow)
            {
                data.ActorDeny.Add(priv.ActorId.Value);
            }
            else if (priv.PartitionId.HasValue && !priv.Allow)
            {
                //this is per partitionId and used to deny a partition
                data.PartitionDeny.Add(priv.PartitionId.Value);
            }
            else if (priv.ActorId.HasValue && priv.Allow)
            {
                //if PartitionDeny already has the current partition id, we should not add it here and skip
                if (priv.PartitionId.HasValue && data.PartitionDeny.Contains(priv.PartitionId.Value))
                    continue;

                //if actor deny already has the current actor id, we should not add it here, otherwise we should
                if (!data.ActorDeny.Contains(priv.ActorId.Value))
                    data.ActorAllow.Add(priv.ActorId.Value);
            }
            else if (priv.PartitionId.HasValue && priv.Allow)
            {
                //if PartitionDeny already has the current partition id, we should not add it here and skip
                if (!data.PartitionDeny.Contains(priv.PartitionId.Value))
                    data.PartitionAllow.Add(priv.PartitionId.Value);
            }
            else if(!priv.PartitionId.HasValue && !priv.ActorId.HasValue){
                // Only the highest-priority global rule sets AllowGlobal, and later global rules
                // never override it.
                if(!data.AllowGlobal.HasValue)
                    data.AllowGlobal = priv.Allow;
            }
        }
    }

    /// <summary>
    /// A null argument keeps the stored value, so callers can refresh one part alone. Details are
    /// always recomputed.
    /// </summary>
    public void Update(bool? systemAdmin, IEnumerable<int>? securityGroups, IEnumerable<IPrivilege>? privileges)
    {
        lock (_lock)
        {
            if(systemAdmin.HasValue)
                SystemAdmin = systemAdmin.Value;

            if (securityGroups != null)
                _securityGroups = securityGroups;

            if (privileges != null)
                _privileges = privileges;

            Process();
        }
    }
}
