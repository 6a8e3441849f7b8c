/*
 * Works out which partitions and actors an administrator is allowed or denied for one permission
 * and any allowed substitutes, and whether a global grant applies. Every constructor records the
 * requested permissions and then calls Parse, so each result is complete once it is constructed.
 * Parse checks the permissions against attributes on the Permissions enum fields and narrows the
 * privilege list. It then walks that list from the highest priority down, and the first privilege
 * seen for an actor or partition decides it.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Db
{
    public class PermissionResult
    {
        public List<int> PartitionAllow { get; set; } = new List<int>();
        public List<int> PartitionDeny { get; set; } = new List<int>();

        /// <summary>
        /// Set for a system administrator, or by an allowing privilege that has no actor and no
        /// partition; nothing here records a global deny, and Result never includes this flag.
        /// </summary>
        public bool GlobalAllow { get; set; }

        public List<int> ActorAllow { get; set; } = new List<int>();
        public List<int> ActorDeny { get; set; } = new List<int>();

        public Permissions PrimaryPermission { get; private set; }
        public Permissions? SubsitutePermission { get; private set; }
        /// <summary>
        /// Read only inside Parse, which runs from the constructors, so setting it afterwards does
        /// not change the lists.
        /// </summary>
        public int? PartitionId { get; set; }

        public List<Permissions> Permissions { get; private set; }
        public PermissionResults Result { get; private set; }

        public PermissionResult(IAdminSession session, Permissions primaryPermission, Permissions? subsitutePermission = null, bool isGlobal = false)
        {
            PrimaryPermission = primaryPermission;
            SubsitutePermission = subsitutePermission;

            Permissions = new List<Permissions>() { primaryPermission };
            if (subsitutePermission.HasValue)
                Permissions.Add(subsitutePermission.Value);

            Parse(session.GetPrivileges(), session.IsSysAdmin, isGlobal);
        }

        public PermissionResult(IAdminSession session, int partitionId, Permissions primaryPermission, Permissions? subsitutePermission = null, bool isGlobal = false)
        {
            PartitionId = partitionId;
            PrimaryPermission = primaryPermission;
            SubsitutePermission = subsitutePermission;

            Permissions = new List<Permissions>() { primaryPermission };
            if (subsitutePermission.HasValue)
                Permissions.Add(subsitutePermission.Value);

            Parse(session.GetPrivileges(), session.IsSysAdmin, isGlobal);
        }

        /// <summary>
        /// The first permission is the primary, and an empty array makes First throw; the other
        /// permissions skip the substitute whitelist check because SubsitutePermission stays null.
        /// </summary>
        public PermissionResult(IAdminSession session, params Permissions[] permissions)
        {
            PrimaryPermission = permissions.First();
            Permissions = permissions.ToList();

            Parse(session.GetPrivileges(), session.IsSysAdmin, false);
        }

        /// <summary>
        /// Works from a given privilege list and never takes the system-administrator shortcut.
        /// </summary>
        public PermissionResult(IEnumerable<IPrivilege> privileges, Permissions primaryPermission, Permissions? subsitutePermission = null, bool isGlobal = false)
        {
            PrimaryPermission = primaryPermission;
            SubsitutePermission = subsitutePermission;

            Permissions = new List<Permissions>() { primaryPermission };
            if (subsitutePermission.HasValue)
                Permissions.Add(subsitutePermission.Value);

            Parse(privileges, false, isGlobal);
        }

        protected void Parse(IEnumerable<IPrivilege> privilegeList, bool sysAdmin, bool isGlobal)
        {
            // A system administrator gets GlobalAllow only: the lists stay empty and Result keeps
            // its default value.
            if (sysAdmin)
            {
                GlobalAllow = true;
                return;
            }

            var primaryPermission = GetPermissionAttribute(PrimaryPermission);

            if (primaryPermission == null)
                throw new InvalidOperationException($"Permission {PrimaryPermission} requires Permission attribute");

            // A substitute equal to the primary needs no whitelist. Any other substitute must be
            // named in the PermissionSubstitutes attribute on the primary enum field, or the whole
            // lookup throws.
            if (SubsitutePermission.HasValue && PrimaryPermission != SubsitutePermission.Value)
            {
                var subsitutes = GetPermissionSubstitutes(PrimaryPermission);

                if (subsitutes == null || !subsitutes.Substitutes.Contains(SubsitutePermission.Value))
                    throw new InvalidOperationException($"Provided permission '{SubsitutePermission}' is not whitelisted to substitute");
            }

            var permissions = Permissions.Select(e => e.ToString()).ToArray();

            var privileges = privilegeList.Where(e => permissions.Contains(e.PermissionId)).Select(e => new Privilege()
            {
                PartitionId = e.PartitionId,
                PermissionId = e.PermissionId,
                ActorId = e.ActorId,
                ActorType = e.ActorType,
                Priority = e.Priority + (e.PermissionId == PrimaryPermission.ToString() ? 10 : 0),
                Allow = e.Allow
            }).OrderByDescending(e => e.Priority).ToList();

            // When a partition is requested, privileges for other partitions drop out, while
            // privileges with no partition stay.
            if (PartitionId.HasValue)
                privileges = privileges.Where(e => !e.PartitionId.HasValue || e.PartitionId == PartitionId).ToList();

            // If any privilege for the primary permission exists, substitute privileges are
            // ignored entirely rather than merged.
            if (privileges.Any(e => e.PermissionId == PrimaryPermission.ToString()))
                privileges = privileges.Where(e => e.PermissionId == PrimaryPermission.ToString()).ToList();

            // Because the list is sorted by descending priority, later privileges for an actor or
            // partition that is already decided are skipped. For example, a deny on partition 3 at
            // priority 5 and an allow on partition 3 at priority 2 yield only PartitionDeny = [3].
            foreach (var privilege in privileges)
            {
                if (privilege.ActorType == primaryPermission.ActorType && privilege.ActorId.HasValue && (ActorAllow.Contains(privilege.ActorId.Value) || ActorDeny.Contains(privilege.ActorId.Value)))
                    continue;

                // This check also covers actor privileges that carry a partition, so an actor
                // privilege in an already decided partition is skipped.
                if (privilege.PartitionId != null && (PartitionAllow.Contains(privilege.PartitionId.Value) || PartitionDeny.Contains(privilege.PartitionId.Value)))
                    continue;

                // Actor entries count only when their ActorType matches the ActorType on the
                // primary permission's attribute; other actor types fall through to the partition
                // branch.
                if (privilege.ActorId.HasValue && primaryPermission.ActorType == privilege.ActorType)
                {
                    if (privilege.Allow)
                        ActorAllow.Add(privilege.ActorId.Value);
                    else
                        ActorDeny.Add(privilege.ActorId.Value);

                }
                else if (privilege.PartitionId != null)
                {
                    // An allow that names an actor of another type still grants its partition, but
                    // such a deny does not deny the whole partition.
                    if (privilege.Allow)
                        PartitionAllow.Add(privilege.PartitionId.Value);
                    else if(!privilege.ActorId.HasValue)
                        PartitionDeny.Add(privilege.PartitionId.Value);
                }
                else if (!privilege.ActorId.HasValue && !privilege.PartitionId.HasValue && privilege.Allow)
                    GlobalAllow = true;
            }

            // The flags mirror which lists are non-empty, so one result can carry both allow and
            // deny flags for different partitions or actors.
            if (PartitionAllow.Count > 0)
                Result |= PermissionResults.PartitionAllow;
            if (PartitionDeny.Count > 0)
                Result |= PermissionResults.PartitionDeny;
            if (ActorAllow.Count > 0)
                Result |= PermissionResults.ActorAllow;
            if (ActorDeny.Count > 0)
                Result |= PermissionResults.ActorDeny;
        }

        /// <summary>
        /// Finds the enum field named by the value and reads its attribute; a missing attribute
        /// gives null, which Parse turns into an exception.
        /// </summary>
        private PermissionAttribute GetPermissionAttribute(Permissions permission) => typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
        /// <summary>
        /// Same lookup for the substitute whitelist; null means no substitute is accepted.
        /// </summary>
        private PermissionSubstitutesAttribute GetPermissionSubstitutes(Permissions permission) => typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionSubstitutesAttribute>();

    }
}
