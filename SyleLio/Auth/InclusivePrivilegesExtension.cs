using System.Reflection;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.Auth
{
    /// <summary>
    /// Extension methods that copy an administrator's or security group's blanket allow rights onto
    /// a newly created actor. Nothing is granted unless the grantee already holds every right for
    /// that actor type only as allows tied to specific actors.
    /// </summary>
    public static class InclusivePrivilegesExtension
    {
        /// <summary>
        /// Creates any inclusive actor-level permissions the current administrator has access to
        /// </summary>
        /// <param name="addPerm">Permission being added</param>
        /// <param name="partitionId">Partition this server was added to</param>
        /// <param name="actor">Actor that was just created</param>
        public static async Task InclusivePartitionAdd(this MainDatabaseContext db, IAdminSession session, IPrivilegeCache privilegeCache, Permissions addPerm, 
            int partitionId, IActor actor)
        {
            // Group ids come from the session, so groups joined after the session started are not
            // considered here.
            var groupIds = session.GetSecurityGroups();

            // Reflection on the enum name throws if addPerm has no PermissionAttribute, because
            // permAttr is dereferenced below without a null check.
            var permAttr = typeof(Permissions).GetField(addPerm.ToString()).GetCustomAttribute<PermissionAttribute>();
            // Null when the session administrator no longer exists, which would throw at the
            // InclusivePermissionAdd checks below.
            var admin = await db.Administrators.Where(e => e.Id == session.AdministratorId).FirstOrDefaultAsync();
            // Administrators are loaded eagerly because the cache refresh at the end walks each
            // group's members without another query.
            var securityGroups = await db.SecurityGroups.Include(e => e.Administrators).Where(e => groupIds.Contains(e.Id)).ToListAsync();

            // Every permission sharing addPerm's actor type; these are the rights that may be
            // copied onto the new actor.
            var actorPermissions = new List<Permissions>();

            //Get all permissions that this actor supports
            foreach (Permissions permission in Enum.GetValues(typeof(Permissions)))
            {
                var permField = typeof(Permissions).GetField(permission.ToString());
                var permAttrCompare = permField.GetCustomAttribute<PermissionAttribute>();

                // Members without a PermissionAttribute (None) are no privilege of any actor.
                if (permAttrCompare != null && permAttrCompare.ActorType == permAttr.ActorType)
                {
                    actorPermissions.Add(permission);
                }
            }

            //Look for any allow privileges that give this administrator this permission
            var sourcePrivileges = await db.Privileges.Where(e => e.PermissionId == addPerm.ToString() && e.Allow 
            && (!e.PartitionId.HasValue || e.PartitionId.Value == partitionId)
            && ((e.AdministratorId.HasValue && e.AdministratorId == session.AdministratorId) 
            || (e.SecurityGroupId.HasValue && groupIds.Contains(e.SecurityGroupId.Value)))).ToListAsync();

            var hasAdmin = false;
            var hasSecurityGroup = new List<int>();
            var hasAdded = false;

            // The admin branch takes precedence: a privilege carrying both an administrator and a
            // group id is treated as an admin grant when the administrator allows inclusive add.
            foreach (var priv in sourcePrivileges)
            {
                // Several admin source privileges (for example one global and one for this
                // partition) may match, but the grants are queued only once.
                if (priv.AdministratorId.HasValue && admin.InclusivePermissionAdd)
                {
                    if (hasAdmin) continue;
                    hasAdmin = true;

                    foreach (var perm in actorPermissions)
                    {
                        // This query has no partition filter, so actor grants from any partition
                        // count toward the all-actor-scoped test.
                        var permPrivileges = await db.Privileges.Where(e => e.PermissionId == perm.ToString() && (e.AdministratorId.HasValue && e.AdministratorId.Value == session.AdministratorId)).ToListAsync();

                        // Requires at least one grant and that every grant is an allow bound to an
                        // actor. A single deny or an unscoped grant blocks copying.
                        if (permPrivileges.Count() > 0 && permPrivileges.All(e => e.Allow && e.ActorId.HasValue))
                        {
                            db.Privileges.Add(Privilege.ActorAllow(perm, session, partitionId, actor.Id));
                            hasAdded = true;
                        }
                    }
                }
                else if (priv.SecurityGroupId.HasValue)
                {
                    // Recorded before the InclusivePermissionAdd check, so groups that opt out
                    // still get their members' caches refreshed.
                    hasSecurityGroup.Add(priv.SecurityGroupId.Value);

                    var group = securityGroups.FirstOrDefault(e => e.Id == priv.SecurityGroupId.Value);

                    // group is null if the privilege names a group absent from the loaded list,
                    // which would throw here.
                    if (!group.InclusivePermissionAdd) continue;

                    foreach (var perm in actorPermissions)
                    {
                        var permPrivileges = await db.Privileges.Where(e => e.PermissionId == perm.ToString() && (e.SecurityGroupId.HasValue && e.SecurityGroupId.Value == priv.SecurityGroupId)).ToListAsync();

                        if (permPrivileges.Count() > 0 && permPrivileges.All(e => e.Allow && e.ActorId.HasValue))
                        {
                            db.Privileges.Add(Privilege.ActorAllowSecurityGroup(perm, priv.SecurityGroupId.Value, partitionId, actor.Id));
                            hasAdded = true;
                        }
                    }
                }
            }

            //If we did not add an admin permission already but we have at least one security group that allows add and the current administrator has been whitelisted to create, add it 
            if (hasSecurityGroup.Count() > 0 && !hasAdmin && admin.InclusivePermissionAdd)
            {
                foreach (var perm in actorPermissions)
                {
                    var permPrivileges = await db.Privileges.Where(e => e.PermissionId == perm.ToString() && (e.AdministratorId.HasValue && e.AdministratorId.Value == session.AdministratorId)).ToListAsync();

                    if (permPrivileges.Count() > 0 && permPrivileges.All(e => e.Allow && e.ActorId.HasValue))
                    {
                        db.Privileges.Add(Privilege.ActorAllow(perm, session, partitionId, actor.Id));
                        hasAdded = true;
                        hasAdmin = true;
                    }
                }
            }

            //If we have added privileges for security groups or an administrator, we need to save and update the quick caches
            if (hasAdded)
            {
                // Save comes before the cache refresh so the cache reads the new rows.
                await db.SaveChangesAsync();

                var toUpdate = new List<int>();

                // hasAdmin can be true with no admin rows added, causing one harmless extra
                // refresh.
                if (hasAdmin) toUpdate.Add(session.AdministratorId);

                foreach (var groupId in hasSecurityGroup)
                {
                    var group = securityGroups.Where(e => e.Id == groupId).FirstOrDefault();

                    // toUpdate removes duplicate admins shared across groups; hasSecurityGroup
                    // itself may repeat a group id, which just repeats this loop.
                    foreach (var groupAdmin in group.Administrators)
                        if (!toUpdate.Contains(groupAdmin.AdministratorId)) toUpdate.Add(groupAdmin.AdministratorId);
                }

                foreach (var adminId in toUpdate)
                    await privilegeCache.UpdateAdmin(session.TenantId, adminId);
            }
        }

        /// <summary>
        /// Creates any inclusive privileges for an actor-level permission depending on the current administrator's permissions
        /// </summary>
        /// <param name="addPerm">The permission the administrator is adding</param>
        /// <param name="actor">The actor that was just created</param>
        public static async Task InclusiveAdd(this MainDatabaseContext db, IAdminSession session, IPrivilegeCache privilegeCache, Permissions addPerm, IActor actor)
        {
            // Same as InclusivePartitionAdd, but source privileges must have no partition, and new
            // grants carry no partition.
            var groupIds = session.GetSecurityGroups();

            var permAttr = typeof(Permissions).GetField(addPerm.ToString()).GetCustomAttribute<PermissionAttribute>();
            var admin = await db.Administrators.Where(e => e.Id == session.AdministratorId).FirstOrDefaultAsync();
            var securityGroups = await db.SecurityGroups.Include(e => e.Administrators).Where(e => groupIds.Contains(e.Id)).ToListAsync();

            var actorPermissions = new List<Permissions>();

            //Get all permissions that this actor supports
            foreach (Permissions permission in Enum.GetValues(typeof(Permissions)))
            {
                var permField = typeof(Permissions).GetField(permission.ToString());
                var permAttrCompare = permField.GetCustomAttribute<PermissionAttribute>();

                if (permAttrCompare != null && permAttrCompare.ActorType == permAttr.ActorType)
                {
                    actorPermissions.Add(permission);
                }
            }

            //Look for any allow privileges that give this administrator this permission
            var sourcePrivileges = await db.Privileges.Where(e => e.PermissionId == addPerm.ToString() && e.Allow 
            && !e.PartitionId.HasValue
            && ((e.AdministratorId.HasValue && e.AdministratorId == session.AdministratorId) 
            || (e.SecurityGroupId.HasValue && groupIds.Contains(e.SecurityGroupId.Value)))).ToListAsync();

            var hasAdmin = false;
            var hasSecurityGroup = new List<int>();
            var hasAdded = false;

            foreach (var priv in sourcePrivileges)
            {
                if (priv.AdministratorId.HasValue && admin.InclusivePermissionAdd)
                {
                    hasAdmin = true;

                    foreach (var perm in actorPermissions)
                    {
                        var permPrivileges = await db.Privileges.Where(e => e.PermissionId == perm.ToString() && (e.AdministratorId.HasValue && e.AdministratorId.Value == session.AdministratorId)).ToListAsync();

                        if (permPrivileges.Count() > 0 && permPrivileges.All(e => e.Allow && e.ActorId.HasValue))
                        {
                            db.Privileges.Add(Privilege.ActorAllow(perm, session, actor.Id));
                            hasAdded = true;
                        }
                    }
                }
                else if (priv.SecurityGroupId.HasValue)
                {
                    hasSecurityGroup.Add(priv.SecurityGroupId.Value);

                    var group = securityGroups.FirstOrDefault(e => e.Id == priv.SecurityGroupId.Value);

                    if (!group.InclusivePermissionAdd) continue;

                    foreach (var perm in actorPermissions)
                    {
                        var permPrivileges = await db.Privileges.Where(e => e.PermissionId == perm.ToString() && (e.SecurityGroupId.HasValue && e.SecurityGroupId.Value == priv.SecurityGroupId)).ToListAsync();

                        if (permPrivileges.Count() > 0 && permPrivileges.All(e => e.Allow && e.ActorId.HasValue))
                        {
                            db.Privileges.Add(Privilege.ActorAllowSecurityGroup(perm, priv.SecurityGroupId.Value, actor.Id));
                            hasAdded = true;
                        }
                    }
                }
            }

            //If we did not add an admin permission already but we have at least one security group that allows add and the current administrator has been whitelisted to create, add it 
            if (hasSecurityGroup.Count() > 0 && !hasAdmin && admin.InclusivePermissionAdd)
            {
                foreach (var perm in actorPermissions)
                {
                    var permPrivileges = await db.Privileges.Where(e => e.PermissionId == perm.ToString() && (e.AdministratorId.HasValue && e.AdministratorId.Value == session.AdministratorId)).ToListAsync();

                    if (permPrivileges.Count() > 0 && permPrivileges.All(e => e.Allow && e.ActorId.HasValue))
                    {
                        db.Privileges.Add(Privilege.ActorAllow(perm, session, actor.Id));
                        hasAdded = true;
                        hasAdmin = true;
                    }
                }
            }

            //If we have added privileges for security groups or an administrator, we need to save and update the quick caches
            if (hasAdded)
            {
                // Save comes before the cache refresh so refreshed entries include the new rows.
                await db.SaveChangesAsync();

                var toUpdate = new List<int>();

                if (hasAdmin) toUpdate.Add(session.AdministratorId);

                foreach (var groupId in hasSecurityGroup)
                {
                    var group = securityGroups.Where(e => e.Id == groupId).FirstOrDefault();

                    foreach (var groupAdmin in group.Administrators)
                        if (!toUpdate.Contains(groupAdmin.AdministratorId)) toUpdate.Add(groupAdmin.AdministratorId);
                }

                foreach (var adminId in toUpdate)
                    await privilegeCache.UpdateAdmin(session.TenantId, adminId);
            }
        }
    }
}
