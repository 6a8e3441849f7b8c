/*
 * Stores one allow or deny rule for a permission, held by either an administrator or a security
 * group. Each rule applies globally, within one partition, or to one actor. Static factories build
 * each combination and stamp a fixed Priority: allows get 1 (global), 2 (partition) and 3 (actor),
 * and denies get 4 (partition), 5 (actor) and 6 (global). The actor factories read the
 * permission's PermissionAttribute by reflection to fill ActorType, and they throw when that
 * attribute is absent.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using System;
using System.Reflection;

namespace ProtectorNet.Db
{
    public class Privilege : IPrivilege
    {
        public int Id { get; set; }

        /// <summary>
        /// True grants the permission and false denies it; the factories set it together with the
        /// matching priority band.
        /// </summary>
        public bool Allow { get; set; }

        /// <summary>
        /// Holds the Permissions member name produced by ToString, so renaming an enum member
        /// changes the stored text and existing rows no longer match it.
        /// </summary>
        public string PermissionId { get; set; }

        /// <summary>
        /// Every factory fills exactly one owner, either the administrator or the security group,
        /// by navigation or by id; the properties themselves do not enforce this.
        /// </summary>
        public int? AdministratorId { get; set; }

        public virtual Administrator Administrator { get; set; }

        public int? SecurityGroupId { get; set; }

        public virtual SecurityGroup SecurityGroup { get; set; }

        /// <summary>
        /// Stays null for global rules and for the actor overloads that take no partition; note
        /// that it is not a navigation-only field, since the factories set the id directly.
        /// </summary>
        public int? PartitionId { get; set; }

        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Copied from the permission's PermissionAttribute by the actor factories and left null by
        /// the global and partition factories.
        /// </summary>
        public PermissionActor? ActorType { get; set; }

        public int? ActorId { get; set; }

        /// <summary>
        /// Set only by the factories: 1–3 for allows and 4–6 for denies, so every deny carries a
        /// larger number than any allow, and a global deny is the largest.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Leaves Allow false, Priority 0 and all scope fields null; the factories below assign
        /// them.
        /// </summary>
        public Privilege()
        {
        }

        #region static global statements
        /// <summary>
        /// Creates global privilege to allow specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        public static Privilege GlobalAllow(Permissions permission, Administrator admin)
        {
            // Sets the Administrator navigation instead of AdministratorId, so the key column is
            // filled only when EF Core tracks or saves the pair.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                Administrator = admin,
                Allow = true,
                Priority = 1
            };
        }

        /// <summary>
        /// Creates global privilege to allow specified permission to a security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroup"></param>
        public static Privilege GlobalAllow(Permissions permission, SecurityGroup securityGroup)
        {
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroup = securityGroup,
                Allow = true,
                Priority = 1
            };
        }

        /// <summary>
        /// Creates global privilege to deny specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        public static Privilege GlobalDeny(Permissions permission, Administrator admin)
        {
            // Priority 6 is the highest number any factory assigns.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                Administrator = admin,
                Allow = false,
                Priority = 6
            };
        }

        /// <summary>
        /// Creates global privilege to deny specified permission to security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroup"></param>
        public static Privilege GlobalDeny(Permissions permission, SecurityGroup securityGroup)
        {
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroup = securityGroup,
                Allow = false,
                Priority = 6
            };
        }
        #endregion

        #region static partition statements
        /// <summary>
        /// Creates partition privilege to allow specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        /// <param name="partitionId"></param>
        public static Privilege PartitionAllow(Permissions permission, Administrator admin, int? partitionId)
        {
            // Because partitionId is nullable here, passing null gives a rule with no partition
            // that still carries partition priority 2.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                Administrator = admin,
                PartitionId = partitionId,
                Allow = true,
                Priority = 2
            };
        }

        /// <summary>
        /// Creates partition privilege to allow specified permission to security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroup"></param>
        /// <param name="partitionId"></param>
        public static Privilege PartitionAllow(Permissions permission, SecurityGroup securityGroup, int partitionId)
        {
            // Unlike the administrator overload, this overload requires a partition id.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroup = securityGroup,
                PartitionId = partitionId,
                Allow = true,
                Priority = 2
            };
        }

        /// <summary>
        /// Creates partition privilege to deny specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        /// <param name="partitionId"></param>
        public static Privilege PartitionDeny(Permissions permission, Administrator admin, int partitionId)
        {
            // Priority 4 sits above every allow and below actor deny (5) and global deny (6).
            return new Privilege
            {
                PermissionId = permission.ToString(),
                Administrator = admin,
                PartitionId = partitionId,
                Allow = false,
                Priority = 4
            };
        }

        /// <summary>
        /// Creates partition privilege to deny specified permission to security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroup"></param>
        /// <param name="partitionId"></param>
        public static Privilege PartitionDeny(Permissions permission, SecurityGroup securityGroup, int partitionId)
        {
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroup = securityGroup,
                PartitionId = partitionId,
                Allow = false,
                Priority = 4
            };
        }
        #endregion

        #region static actor statements
        /// <summary>
        /// Creates actor privilege to allow specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        /// <param name="partitionId"></param>
        /// <param name="actorId"></param>
        public static Privilege ActorAllow(Permissions permission, Administrator admin, int? partitionId, int actorId)
        {
            // Looks up the enum field by name and reads its PermissionAttribute; for example, a
            // member carrying that attribute yields its ActorType, which is stored next to the
            // given actorId.
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                // Throws when the permission's enum member has no PermissionAttribute, since the
                // rule would otherwise have no ActorType.
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            // Copies the given partitionId as-is, so null leaves the rule unscoped by partition
            // while it keeps actor priority 3.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                Administrator = admin,
                PartitionId = partitionId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = true,
                Priority = 3
            };
        }

        /// <summary>
        /// Creates actor privilege to allow specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        /// <param name="partitionId"></param>
        /// <param name="actorId"></param>
        public static Privilege ActorAllow(Permissions permission, IAdminSession admin, int partitionId, int actorId)
        {
            // Takes only AdministratorId from the session; the Administrator navigation stays
            // null.
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            return new Privilege
            {
                PermissionId = permission.ToString(),
                AdministratorId = admin.AdministratorId,
                PartitionId = partitionId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = true,
                Priority = 3
            };
        }

        /// <summary>
        /// Creates actor privilege to allow specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        public static Privilege ActorAllow(Permissions permission, IAdminSession admin, int actorId)
        {
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            // No partition is given, so PartitionId stays null and the rule is bound only to the
            // actor.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                AdministratorId = admin.AdministratorId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = true,
                Priority = 3
            };
        }

        /// <summary>
        /// Creates actor privilege to allow specified permission to security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroup"></param>
        /// <param name="partitionId"></param>
        /// <param name="actorId"></param>
        public static Privilege ActorAllow(Permissions permission, SecurityGroup securityGroup, int partitionId, int actorId)
        {
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroup = securityGroup,
                PartitionId = partitionId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = true,
                Priority = 3
            };
        }

        /// <summary>
        /// Creates actor privilege to allow specified permission to security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroupId"></param>
        /// <param name="partitionId"></param>
        /// <param name="actorId"></param>
        public static Privilege ActorAllowSecurityGroup(Permissions permission, int securityGroupId, int partitionId, int actorId)
        {
            // Works from bare ids, so the SecurityGroup navigation stays null and only the key is
            // stored.
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroupId = securityGroupId,
                PartitionId = partitionId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = true,
                Priority = 3
            };
        }

        /// <summary>
        /// Creates actor privilege to allow specified permission to security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroupId"></param>
        /// <param name="actorId"></param>
        public static Privilege ActorAllowSecurityGroup(Permissions permission, int securityGroupId, int actorId)
        {
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            // Same as the overload above but without a partition, leaving PartitionId null.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroupId = securityGroupId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = true,
                Priority = 3
            };
        }

        /// <summary>
        /// Creates actor privilege to deny specified permission to administrator
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="admin"></param>
        /// <param name="partitionId"></param>
        /// <param name="actorId"></param>
        public static Privilege ActorDeny(Permissions permission, Administrator admin, int? partitionId, int actorId)
        {
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            // An actor deny gets priority 5, one step above a partition deny and one below a
            // global deny.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                Administrator = admin,
                PartitionId = partitionId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = false,
                Priority = 5
            };
        }

        /// <summary>
        /// Creates actor privilege to deny specified permission to security group
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="securityGroup"></param>
        /// <param name="partitionId"></param>
        /// <param name="actorId"></param>
        public static Privilege ActorDeny(Permissions permission, SecurityGroup securityGroup, int partitionId, int actorId)
        {
            PermissionAttribute permissionMeta = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (permissionMeta == null)
            {
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            }
            // Mirrors the administrator actor deny, but uses the SecurityGroup navigation and a
            // non-null partition.
            return new Privilege
            {
                PermissionId = permission.ToString(),
                SecurityGroup = securityGroup,
                PartitionId = partitionId,
                ActorType = permissionMeta.ActorType,
                ActorId = actorId,
                Allow = false,
                Priority = 5
            };
        }
        #endregion
    }
}
