/*
 * Moves one tenant's administrator rights into the fine-grained privilege table in two passes over
 * one database context. The first pass expands each legacy per-partition permission string through
 * MapOldPermission into one allow row per new permission, then deletes the legacy row. The second
 * pass replaces each stored privilege whose id names a combined permission with one row per part,
 * copying every other field. Both passes only stage changes. The single SaveChangesAsync at the
 * end writes them together, so nothing reaches the database if the method fails before it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Auth;

/// <summary>
/// Holds no state besides its dependencies; each Migrate call opens its own tenant database and
/// disposes it when done.
/// </summary>
public class PermissionMigrator : IPermissionMigrator
{
    private readonly ILogger<PermissionMigrator> _logger;
    private readonly ITenantDatabaseLocator _databaseLocator;

    public PermissionMigrator(ILogger<PermissionMigrator> logger, ITenantDatabaseLocator databaseLocator)
    {
        _logger = logger;
        _databaseLocator = databaseLocator;
    }

    public async Task Migrate(Guid tenantId)
    {
        // The using declaration disposes the context when the method exits, whether the save
        // succeeded or threw.
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // Loads every legacy row for the tenant at once; the loop below changes only the tracked
        // context, not this list.
        var adminPermissions =
            await db.AdministratorPartitionPrivileges.ToListAsync();

        // The count check only guards the log line; an empty list would skip the loop anyway.
        if (adminPermissions.Count > 0)
        {
            _logger.LogInformation("Migrating {0} old permissions to new permission schema", adminPermissions.Count);
            foreach (var permission in adminPermissions)
            {
                // Legacy rows that cannot be mapped are skipped and not removed, so they stay in
                // the table and log a warning again on every later run.
                var newPermissions = MapOldPermission(permission.Permission);
                if (newPermissions == null)
                    continue;
                // Migrated rows carry no actor or security group, keep the legacy row's
                // administrator and partition, and are always allowed at priority 2.
                // AdminPrivilegeCache evaluates higher priorities first, so a row at priority 3 or
                // more for the same permission is seen before these.
                foreach(var newPerm in newPermissions.Distinct())
                    db.Privileges.Add(new Privilege
                    {
                        PermissionId = newPerm.ToString(),
                        AdministratorId = permission.AdministratorId,
                        PartitionId = permission.PartitionId,
                        Allow = true,
                        Priority = 2
                    });
                // Removing the legacy row once its replacements are staged means a successful run
                // leaves only unmappable legacy rows, so a second run adds nothing new.
                db.AdministratorPartitionPrivileges.Remove(permission);
            }
        }

        // Compare to previous migration. All sub permissions were combined previously
        var privileges = await db.Privileges.ToListAsync();

        // Rows whose id is not one of the combined names get null from SplitNewPermissions and
        // stay exactly as they are.
        foreach (var privilege in privileges)
        {
            // Example: a row with id "Edit_Dashboards", Allow false, priority 3 becomes two rows,
            // Edit_MapDashboardWidget and Edit_StatisticsDashboardWidget. Each keeps Allow false,
            // priority 3, and the same administrator, partition, security group and actor.
            var splitNewPermissions = SplitNewPermissions(privilege.PermissionId);
            if (splitNewPermissions == null)
                continue;

            foreach (var splitPerm in splitNewPermissions)
            {
                db.Privileges.Add(new Privilege
                {
                    PermissionId = splitPerm.ToString(),
                    AdministratorId = privilege.AdministratorId,
                    PartitionId = privilege.PartitionId,
                    Allow = privilege.Allow,
                    Priority = privilege.Priority,
                    SecurityGroupId = privilege.SecurityGroupId,
                    ActorType = privilege.ActorType,
                    ActorId = privilege.ActorId
                });
            }
            // The combined row is removed only after its parts are added. The split names are not
            // themselves keys of SplitNewPermissions, so a later run finds nothing left to split.
            db.Privileges.Remove(privilege);
        }

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Maps a combined permission id to its parts by exact, case-sensitive string match; any other
    /// value returns null, which Migrate treats as nothing to split. Here "Override_Door" yields
    /// the override modes, without Override_Door_Resume and Pulse_Door, which MapOldPermission
    /// adds for the legacy name.
    /// </summary>
    public List<Permissions>? SplitNewPermissions(string permission)
    {
        return permission switch
        {
            "Edit_Dashboards" => new List<Permissions>()
            {
                Permissions.Edit_Global_Dashboards,
                Permissions.Edit_Admin_Dashboards
            },
            "Add_Dashboards" => new List<Permissions>()
            {
                Permissions.Add_Global_Dashboards,
                Permissions.Add_Admin_Dashboards

            },
            "Delete_Dashboards" => new List<Permissions>()
            {
                Permissions.Delete_Global_Dashboards,
                Permissions.Delete_Admin_Dashboards,
            },
            "Override_Door" => new List<Permissions>()
            {
                Permissions.Override_Door_Lockdown,
                Permissions.Override_Door_Unlock,
                Permissions.Override_Door_Card,
                Permissions.Override_Door_Pin,
                Permissions.Override_Door_CardOrPin,
                Permissions.Override_Door_CardAndPin,
                Permissions.Override_Door_FirstCredentialIn,
                Permissions.Override_Door_DualCredential,
                Permissions.Override_Door_UntilResumed,
                Permissions.Override_Door_NextSchedule,
                Permissions.Override_Door_TimedOverride,
                Permissions.Override_Door_CrisisLevel
            },
            _ => null
        };
    }

    /// <summary>
    /// Translates a legacy permission name into its new permissions by exact string match. Names
    /// listed here expand to a group, usually the View, Edit, Add and Delete variants of one area
    /// plus related rights. Any other name is parsed as a Permissions member; when it matches, it
    /// is kept as a one-item list, so a legacy name that already exists in the new enum passes
    /// through unchanged. Names that match nothing return null after a warning.
    /// </summary>
    public List<Permissions>? MapOldPermission(string oldPermission)
    {
        return oldPermission switch
        {
            "Manage_Access_Privilege_Groups" => new List<Permissions>() { Permissions.View_Access_Privilege_Groups, Permissions.Edit_Access_Privilege_Groups, Permissions.Add_Access_Privilege_Groups, Permissions.Delete_Access_Privilege_Groups  },
            "Manage_Sites" => new List<Permissions>() { Permissions.View_Sites, Permissions.Edit_Sites, Permissions.Add_Sites, Permissions.Delete_Sites, Permissions.Manage_Site_AntiPassback }, 
            "Manage_Users" => new List<Permissions>() { Permissions.View_Users, Permissions.Edit_Users, Permissions.Add_Users, Permissions.Delete_Users, Permissions.Delete_Users, Permissions.Manage_Users_Custom_Fields, Permissions.Manage_Users_Images, Permissions.Manage_Users_Credentials, Permissions.Manage_Users_Actions, Permissions.View_Users_PINs, Permissions.Manage_Users_AntiPassback },
            "Manage_Doors" => new List<Permissions>() { Permissions.View_Doors, Permissions.Edit_Doors, Permissions.Add_Doors, Permissions.Delete_Doors, Permissions.Manage_Door_Readers, Permissions.Manage_Door_AntiPassback, Permissions.Manage_Door_Cameras },
            "Manage_Elevators" => new List<Permissions>() { Permissions.View_Elevators, Permissions.Edit_Elevators, Permissions.Add_Elevators, Permissions.Delete_Elevators, Permissions.Manage_Elevator_Floors, Permissions.Manage_Elevator_Reader, Permissions.Manage_Elevator_Cameras },
            "Manage_Panels" => new List<Permissions>() { Permissions.View_Panels, Permissions.Edit_Panels, Permissions.Add_Panels, Permissions.Delete_Panels, Permissions.Manage_Panel_IO },
            "Manage_Holidays" => new List<Permissions>() { Permissions.View_Holidays, Permissions.Edit_Holidays, Permissions.Add_Holidays, Permissions.Delete_Holidays },
            "Manage_Door_TimeZones" => new List<Permissions>() { Permissions.View_Door_TimeZones, Permissions.Edit_Door_TimeZones, Permissions.Add_Door_TimeZones, Permissions.Delete_Door_TimeZones },
            "Manage_Floor_TimeZones" => new List<Permissions>() { Permissions.View_Floor_TimeZones, Permissions.Edit_Floor_TimeZones, Permissions.Add_Floor_TimeZones, Permissions.Delete_Floor_TimeZones },
            "Manage_Door_Holiday_Groups" => new List<Permissions>() { Permissions.View_Door_Holiday_Groups, Permissions.Edit_Door_Holiday_Groups, Permissions.Add_Door_Holiday_Groups, Permissions.Delete_Door_Holiday_Groups },
            "Manage_OneTimeRun_TimeZones" => new List<Permissions>() { Permissions.View_Door_OneTimeRuns, Permissions.Edit_Door_OneTimeRuns, Permissions.Add_Door_OneTimeRuns, Permissions.Delete_Door_OneTimeRuns, Permissions.View_Floor_OneTimeRuns, Permissions.Edit_Floor_OneTimeRuns, Permissions.Add_Floor_OneTimeRuns, Permissions.Delete_Floor_OneTimeRuns },
            "Manage_Door_Holiday_TimeZones" => new List<Permissions>() { Permissions.View_Door_Holiday_TimeZones, Permissions.Edit_Door_Holiday_TimeZones, Permissions.Add_Door_Holiday_TimeZones, Permissions.Delete_Door_Holiday_TimeZones },
            "Manage_Floor_Holiday_TimeZones" => new List<Permissions>() { Permissions.View_Floor_Holiday_TimeZones, Permissions.Edit_Floor_Holiday_TimeZones, Permissions.Add_Floor_Holiday_TimeZones, Permissions.Delete_Floor_Holiday_TimeZones },
            "Manage_Floor_Holiday_Groups" => new List<Permissions>() { Permissions.View_Floor_Holiday_Groups, Permissions.Edit_Floor_Holiday_Groups, Permissions.Add_Floor_Holiday_Groups, Permissions.Delete_Floor_Holiday_Groups },
            "Manage_User_Holiday_Groups" => new List<Permissions>() { Permissions.View_User_Holiday_Groups, Permissions.Edit_User_Holiday_Groups, Permissions.Add_User_Holiday_Groups, Permissions.Delete_User_Holiday_Groups },
            "Manage_User_Holiday_TimeZones" => new List<Permissions>() { Permissions.View_User_Holiday_TimeZones, Permissions.Edit_User_Holiday_TimeZones, Permissions.Add_User_Holiday_TimeZones, Permissions.Delete_User_Holiday_TimeZones },
            "Manage_User_TimeZones" => new List<Permissions>() { Permissions.View_User_TimeZones, Permissions.Edit_User_TimeZones, Permissions.Add_User_TimeZones, Permissions.Delete_User_TimeZones },
            "Override_Door" => new List<Permissions>() { Permissions.Override_Door_Lockdown, Permissions.Override_Door_Unlock, Permissions.Override_Door_Card, Permissions.Override_Door_Pin, Permissions.Override_Door_CardOrPin, Permissions.Override_Door_CardAndPin, Permissions.Override_Door_FirstCredentialIn, Permissions.Override_Door_DualCredential, Permissions.Override_Door_UntilResumed, Permissions.Override_Door_NextSchedule, Permissions.Override_Door_TimedOverride, Permissions.Override_Door_CrisisLevel, Permissions.Override_Door_Resume, Permissions.Pulse_Door},
            "Manage_Cameras_And_Integration" => new List<Permissions>() { Permissions.View_Camera_Systems, Permissions.Edit_Camera_Systems, Permissions.Add_Camera_Systems, Permissions.Delete_Camera_Systems },
            "Manage_Input_TimeZones" => new List<Permissions>() { Permissions.View_Input_TimeZones, Permissions.Edit_Input_TimeZones, Permissions.Add_Input_TimeZones, Permissions.Delete_Input_TimeZones },
            "Manage_Output_TimeZones" => new List<Permissions>() { Permissions.View_Output_TimeZones, Permissions.Edit_Output_TimeZones, Permissions.Add_Output_TimeZones, Permissions.Delete_Output_TimeZones },
            "Manage_Device_Holiday_Groups" => new List<Permissions>() { Permissions.View_Device_Holiday_Groups, Permissions.Edit_Device_Holiday_Groups, Permissions.Add_Device_Holiday_Groups, Permissions.Delete_Device_Holiday_Groups },
            "Manage_Input_Holiday_TimeZones" => new List<Permissions>() { Permissions.View_Input_Holiday_TimeZones, Permissions.Edit_Input_Holiday_TimeZones, Permissions.Add_Input_Holiday_TimeZones, Permissions.Delete_Input_Holiday_TimeZones },
            "Manage_Output_Holiday_TimeZones" => new List<Permissions>() { Permissions.View_Output_Holiday_TimeZones, Permissions.Edit_Output_Holiday_TimeZones, Permissions.Add_Output_Holiday_TimeZones, Permissions.Delete_Output_Holiday_TimeZones },
            "Manage_APB" => new List<Permissions>() { Permissions.Manage_Users_AntiPassback },
            "Manage_Notification_Rules" => new List<Permissions>() { Permissions.Manage_Admin_Notification_Rules, Permissions.View_Notification_Settings, Permissions.Manage_Global_Notification_Rules },
            "Execute_Normal_Security_ActionPlans" => new List<Permissions>() { Permissions.View_ActionPlans },
            "Manage_Maps" => new List<Permissions>() { Permissions.View_Maps, Permissions.Edit_Maps, Permissions.Add_Maps, Permissions.Delete_Maps  },
            _ => Enum.TryParse<Permissions>(oldPermission, out var perm) ? new List<Permissions> { perm } : log()
        };

        // A local function lets the fallback arm log and still yield the null that a switch
        // expression arm needs; it captures oldPermission and the logger.
        List<Permissions>? log() {
            _logger.LogWarning("Failed to map old permission {oldPermission} to new permission list", oldPermission);
            return null;
        }
    }
}
