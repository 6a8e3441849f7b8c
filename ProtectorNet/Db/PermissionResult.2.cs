/*
 * Checks an admin's stored privileges against one requested permission, plus optional alternates,
 * and sorts the matching rules into global, per-partition and per-actor allow and deny sets. Each
 * constructor fills PrimaryPermission, SubsitutePermission and the Permissions list, then calls
 * Parse, which relies on those being set first. Parse filters the privileges to the requested
 * permissions and ranks rules of the primary permission above the others. The first rule seen for
 * a given actor or partition decides it. Summary flags are then written to Result; a sysadmin
 * session short-circuits to GlobalAllow.
 */
using System.Reflection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db;


public class PermissionResult
{
    /// <summary>
    /// Set only by a sysadmin session or by a global rule that allows; a global deny rule leaves it
    /// unchanged.
    /// </summary>
    public bool GlobalAllow { get; set; }

    public Permissions PrimaryPermission { get; private set; }

    public Permissions? SubsitutePermission { get; private set; }

    public int? PartitionId { get; set; }

    /// <summary>
    /// The primary permission comes first, followed by the substitute or the remaining params
    /// values; Parse matches privileges against every entry.
    /// </summary>
    public List<Permissions> Permissions { get; private set; }

    /// <summary>
    /// After Parse, a given partition id sits in at most one of PartitionAllow and PartitionDeny,
    /// and likewise for an actor id in ActorAllow and ActorDeny.
    /// </summary>
    public List<int> PartitionAllow { get; set; } = new();

    public List<int> PartitionDeny { get; set; } = new();

    public List<int> ActorAllow { get; set; } = new();

    public List<int> ActorDeny { get; set; } = new();

    /// <summary>
    /// Only partition and actor flags are set here; GlobalAllow is not reflected, and a sysadmin
    /// session leaves Result at its default.
    /// </summary>
    public PermissionResults Result { get; private set; }

    public PermissionResult(IAdminSession session, Permissions primaryPermission, Permissions? subsitutePermission = null)
    {
        PrimaryPermission = primaryPermission;
        SubsitutePermission = subsitutePermission;
        Permissions = new List<Permissions>() { primaryPermission };
        if (subsitutePermission.HasValue)
            Permissions.Add(subsitutePermission.Value);

        Parse(session.GetPrivileges(), session.IsSysAdmin);
    }

    public PermissionResult(IAdminSession session, int partitionId, Permissions primaryPermission, Permissions? subsitutePermission = null)
    {
        PartitionId = partitionId;
        PrimaryPermission = primaryPermission;
        SubsitutePermission = subsitutePermission;
        Permissions = new List<Permissions>() { primaryPermission };
        if (subsitutePermission.HasValue)
            Permissions.Add(subsitutePermission.Value);

        Parse(session.GetPrivileges(), session.IsSysAdmin);
    }

    public PermissionResult(IAdminSession session, params Permissions[] permissions)
    {
        // First() throws on an empty array; SubsitutePermission stays null here, so the extra
        // permissions skip the substitute whitelist check in Parse.
        PrimaryPermission = permissions.First();
        Permissions = permissions.ToList();
        Parse(session.GetPrivileges(), session.IsSysAdmin);
    }

    public PermissionResult(IEnumerable<IPrivilege> privileges, Permissions primaryPermission, Permissions? subsitutePermission = null)
    {
        PrimaryPermission = primaryPermission;
        SubsitutePermission = subsitutePermission;
        Permissions = new List<Permissions>() { primaryPermission };
        if (subsitutePermission.HasValue)
            Permissions.Add(subsitutePermission.Value);

        // A raw privilege list is never treated as sysadmin, so the rules are always evaluated.
        Parse(privileges, false);
    }

    /// <summary>
    /// Looks up the enum field by name; a value with no named member gives a null field and so a
    /// null attribute.
    /// </summary>
    private PermissionAttribute? GetPermissionAttribute(Permissions permission) => typeof(Permissions).GetField(permission.ToString())?.GetCustomAttribute<PermissionAttribute>();

    private PermissionSubstitutesAttribute? GetPermissionSubstitutes(Permissions permission) => typeof(Permissions).GetField(permission.ToString())?.GetCustomAttribute<PermissionSubstitutesAttribute>();

    protected void Parse(IEnumerable<IPrivilege> privilegeList, bool sysAdmin)
    {
        if (sysAdmin)
        {
            GlobalAllow = true;
        }
        else
        {
            
            var primaryPermission = GetPermissionAttribute(this.PrimaryPermission);
            // The attribute supplies the ActorType that actor-scoped rules must match.
            if (primaryPermission == null) throw new InvalidOperationException($"Permission {PrimaryPermission} requires Permission attribute");

            // A substitute equal to the primary needs no whitelist entry.
            if (SubsitutePermission.HasValue && !(PrimaryPermission == SubsitutePermission.Value))
            {
                var subPermission = GetPermissionSubstitutes(PrimaryPermission);
                if (subPermission == null || !subPermission.Substitutes.Contains(SubsitutePermission.Value)) throw new InvalidOperationException($"Provided permission '{SubsitutePermission}' is not whitelisted to subsititute");
            }
            // Privileges are matched by enum member name against PermissionId.
            var targetPermissions = Permissions.Select(e => e.ToString()).ToArray();
            var cleanedPrivileges = privilegeList
                .Where(e => targetPermissions.Contains(e.PermissionId))
                .Select(e => new Privilege()
                {
                    PartitionId = e.PartitionId,
                    PermissionId = e.PermissionId,
                    ActorId = e.ActorId,
                    ActorType = e.ActorType,
                    Priority = e.Priority + (e.PermissionId == this.PrimaryPermission.ToString() ? 10 : 0),
                    Allow = e.Allow
                })
                .OrderByDescending(e => e.Priority).ToList();

            // Keeps rules with no partition plus those for the requested partition, without
            // changing their priority order.
            if (PartitionId != null) cleanedPrivileges = cleanedPrivileges.Where(e => e.PartitionId == null || e.PartitionId == PartitionId).ToList();

            foreach (var p in cleanedPrivileges)
            {
                // An actor already decided by a higher-priority rule is skipped, so the first
                // match wins.
                if (p.ActorId != null && p.ActorType == primaryPermission.ActorType && (ActorAllow.Contains(p.ActorId.Value) || ActorDeny.Contains(p.ActorId.Value)))
                {
                }
                else if (p.PartitionId != null && (PartitionAllow.Contains(p.PartitionId.Value) || PartitionDeny.Contains(p.PartitionId.Value)))
                {
                }
                else if (p.ActorId != null)
                {
                    // Rules for other actor types are ignored for this permission.
                    if (p.ActorType != primaryPermission.ActorType)
                    {
                        // Incorrect actor
                        continue;
                    }
                    // Actor based
                    if (p.Allow)
                        ActorAllow.Add(p.ActorId.Value);
                    else
                        ActorDeny.Add(p.ActorId.Value);
                }
                else if (p.PartitionId != null)
                {
                    // Partition based
                    if (p.Allow)
                        PartitionAllow.Add(p.PartitionId.Value);
                    else
                        PartitionDeny.Add(p.PartitionId.Value);
                }
                else if (p.ActorId == null && p.PartitionId == null) // Global rule for this Permission
                {
                    if (p.Allow)
                        GlobalAllow = true;
                }
            }

            // Flags combine, so allow and deny results can both be set.
            if (this.PartitionAllow.Count > 0) Result |= PermissionResults.PartitionAllow;
            if (this.PartitionDeny.Count > 0) Result |= PermissionResults.PartitionDeny;
            if (this.ActorAllow.Count > 0) Result |= PermissionResults.ActorAllow;
            if (this.ActorDeny.Count > 0) Result |= PermissionResults.ActorDeny;
        }
    }

}
