/*
 * Represents one permission grant or denial, issued to either an administrator or a security group
 * and optionally narrowed to a partition, an actor type and a single actor. Static factories build
 * each kind of record and stamp the Priority used for conflict resolution, from 1 for a global
 * allow up to 6 for a global deny, so any deny outranks any allow. The actor-level factories read
 * the PermissionAttribute on the Permissions enum field by reflection to fill ActorType, and throw
 * NotImplementedException when that attribute is missing.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using System;
using System.Reflection;

namespace ProtectorNet.Db
{
    public class Privilege : IPrivilege
    {
        public int Id { get ; set; }
        public bool Allow { get; set; }

        /// <summary>
        /// Holds the Permissions member name, because every factory writes permission.ToString()
        /// here.
        /// </summary>
        public string PermissionId { get; set; }

        // Issued to an Administrator
        public int? AdministratorId { get; set; }
        public virtual Administrator Administrator { get; set; }
        // or
        // Issued to a Security Group
        public int? SecurityGroupId { get; set; }
        public virtual SecurityGroup SecurityGroup { get; set; }

        // Limited  to a Partition or Global. When NULL, the issuance is GLOBAL
        public int? PartitionId { get; set; }
        public virtual Partition Partition { get; set; }

        // If this privilege's applies only to a certain type of actors. When NULL ALL actor types are applicable
        public PermissionActor? ActorType { get; set; }

        // If this privilege applies only to a certain actor. When NULL, ALL actors are affected
        public int? ActorId { get; set; }

        // The priority of the Permission. Resolution of the conflict occurs in this order:
        // 1 : [LOWEST] Global Authorization. Applies to all actors and all partitions
        // 2 : Partition authorization. Applies to all actors of a ceratin partition
        // 3 : Actorauthorization. Applies to a specific actor on a specific partition
        // 4 : Partition Denial. Applies to all actors of a ceratin partition
        // 5 : Actor Denial. Applies to a specific actor on a specific partition
        // 6 : [GLOBAL] Global Denial. Applies to all actors and all partitions
        public int Priority { get; set; }

        public Privilege()
        {}

        /// <summary>
        /// The global factories set neither PartitionId, ActorType nor ActorId, leaving the record
        /// unrestricted; allows get Priority 1 and denies Priority 6.
        /// </summary>
        public static Privilege GlobalAllow (Permissions permission, Administrator admin)
            => new Privilege { PermissionId = permission.ToString(), Administrator = admin, Allow = true, Priority = 1 };

        public static Privilege GlobalAllow(Permissions permission, SecurityGroup securityGroup)
           => new Privilege { PermissionId = permission.ToString(), SecurityGroup = securityGroup, Allow = true, Priority = 1 };

        /// <summary>
        /// Global deny records get Priority 6, the highest rank, so no narrower allow can outrank
        /// them.
        /// </summary>
        public static Privilege GlobalDeny(Permissions permission, Administrator admin)
            => new Privilege { PermissionId = permission.ToString(), Administrator = admin, Allow = false, Priority = 6 };

        public static Privilege GlobalDeny(Permissions permission, SecurityGroup securityGroup)
           => new Privilege { PermissionId = permission.ToString(), SecurityGroup = securityGroup, Allow = false, Priority = 6 };

        /// <summary>
        /// Takes a nullable partition: passing null gives a Priority 2 allow with no partition,
        /// shaped like a global grant but ranked above a global allow.
        /// </summary>
        public static Privilege PartitionAllow(Permissions permission, Administrator admin, int? partitionId)
            => new Privilege { PermissionId = permission.ToString(), Administrator = admin, PartitionId = partitionId, Allow = true, Priority = 2 };

        public static Privilege PartitionAllow(Permissions permission, SecurityGroup securityGroup, int partitionId)
          => new Privilege { PermissionId = permission.ToString(), SecurityGroup = securityGroup, PartitionId = partitionId, Allow = true, Priority = 2 };

        /// <summary>
        /// Partition denials get Priority 4, above every allow the factories produce.
        /// </summary>
        public static Privilege PartitionDeny(Permissions permission, Administrator admin, int partitionId)
            => new Privilege { PermissionId = permission.ToString(), Administrator = admin, PartitionId = partitionId, Allow = false, Priority = 4 };

        public static Privilege PartitionDeny(Permissions permission, SecurityGroup securityGroup, int partitionId)
           => new Privilege { PermissionId = permission.ToString(), SecurityGroup = securityGroup, PartitionId = partitionId, Allow = false, Priority = 4 };


        /// <summary>
        /// Sets the Administrator navigation, not AdministratorId. Actor allows get Priority 3, and
        /// with a null partitionId the grant reaches that actor in any partition.
        /// </summary>
        public static Privilege ActorAllow (Permissions permission, Administrator admin, int? partitionId, int actorId)
        {
            // Reflection looks up the enum field by name. For a value with no named member,
            // ToString yields digits, GetField returns null, and GetCustomAttribute throws
            // ArgumentNullException before the null check runs.
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            // ActorType comes only from this attribute, so a permission without one cannot be
            // turned into an actor-level record.
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), Administrator = admin, PartitionId = partitionId, ActorType = attr.ActorType, ActorId = actorId, Allow = true, Priority = 3 };
        }

        /// <summary>
        /// Session overloads copy only AdministratorId from the session and leave the Administrator
        /// navigation empty.
        /// </summary>
        public static Privilege ActorAllow(Permissions permission, IAdminSession admin, int partitionId, int actorId)
        {
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), AdministratorId = admin.AdministratorId, PartitionId = partitionId, ActorType = attr.ActorType, ActorId = actorId, Allow = true, Priority = 3 };
        }

        /// <summary>
        /// With no partition argument, PartitionId stays null, so the grant covers the actor
        /// globally.
        /// </summary>
        public static Privilege ActorAllow(Permissions permission, IAdminSession admin, int actorId)
        {
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), AdministratorId = admin.AdministratorId, ActorType = attr.ActorType, ActorId = actorId, Allow = true, Priority = 3 };
        }

        /// <summary>
        /// Needs a loaded SecurityGroup entity, and here the partition is required, not nullable.
        /// </summary>
        public static Privilege ActorAllow(Permissions permission, SecurityGroup securityGroup, int partitionId, int actorId)
        {
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), SecurityGroup = securityGroup, PartitionId = partitionId, ActorType = attr.ActorType, ActorId = actorId, Allow = true, Priority = 3 };
        }
        /// <summary>
        /// Takes the security group's key directly instead of an entity, for callers that only hold
        /// the id.
        /// </summary>
        public static Privilege ActorAllowSecurityGroup(Permissions permission, int securityGroupId, int partitionId, int actorId)
        {
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), SecurityGroupId = securityGroupId, PartitionId = partitionId, ActorType = attr.ActorType, ActorId = actorId, Allow = true, Priority = 3 };
        }
        /// <summary>
        /// The partition-free form of the key-based group grant, leaving PartitionId null.
        /// </summary>
        public static Privilege ActorAllowSecurityGroup(Permissions permission, int securityGroupId, int actorId)
        {
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), SecurityGroupId = securityGroupId, ActorType = attr.ActorType, ActorId = actorId, Allow = true, Priority = 3 };
        }

        /// <summary>
        /// Actor denials get Priority 5. For example, if the same actor has an ActorAllow at 3 and
        /// an ActorDeny at 5, the conflict resolves to deny, and only a global deny at 6 ranks
        /// higher.
        /// </summary>
        public static Privilege ActorDeny(Permissions permission, Administrator admin, int? partitionId, int actorId)
        {
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), Administrator = admin, PartitionId = partitionId, ActorType = attr.ActorType, ActorId = actorId, Allow = false, Priority = 5 };
        }

        /// <summary>
        /// Unlike the administrator overload, the partition is a required int here, so a group's
        /// actor denial is always tied to one partition.
        /// </summary>
        public static Privilege ActorDeny(Permissions permission, SecurityGroup securityGroup, int partitionId, int actorId)
        {
            var attr = typeof(Permissions).GetField(permission.ToString()).GetCustomAttribute<PermissionAttribute>();
            if (attr == null)
                throw new NotImplementedException($"Permission '{permission}' does not have a Permission attribute");
            return new Privilege { PermissionId = permission.ToString(), SecurityGroup = securityGroup, PartitionId = partitionId, ActorType = attr.ActorType, ActorId = actorId, Allow = false, Priority = 5 };
        }

    }
}
