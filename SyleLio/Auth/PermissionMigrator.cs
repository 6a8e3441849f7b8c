/*
 * Reads a tenant's legacy administrator-partition permission rows, turns each one into new
 * Privilege rows through a fixed table of names, and deletes the rows it converted, all in one
 * save. Migrate gets a database context for the tenant and loads the legacy rows. It calls
 * MapOldPermission for each row's name, and it queues the inserts and the removal on the same
 * context before saving once. MapOldPermission changes no state and only logs a warning when a
 * name has no mapping. A row it cannot map stays in the legacy table, so a later run loads only
 * those rows and writes nothing for them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.MultiTenant.Database;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Db;

namespace ProtectorNet.Auth;
/// <summary>
/// Converts a tenant's legacy per-partition permission rows into granular Privilege rows, removing
/// each legacy row it converts.
/// </summary>
public class PermissionMigrator : IPermissionMigrator
{
    /// <summary>
    /// Shared by both methods: Migrate logs how many rows it loaded, and MapOldPermission warns
    /// about each name it cannot map.
    /// </summary>
    private readonly ILogger<PermissionMigrator> _logger;
    /// <summary>
    /// Supplies a separate database context for each tenant; Migrate asks it for a new context on
    /// every call.
    /// </summary>
    private readonly ITenantDatabaseLocator _databaseLocator;

    /// <summary>
    /// Both dependencies are stored as given; the constructor does no other work, so nothing
    /// touches a database until Migrate runs.
    /// </summary>
    public PermissionMigrator(ILogger<PermissionMigrator> logger, ITenantDatabaseLocator databaseLocator)
    {
        _logger = logger;
        _databaseLocator = databaseLocator;
    }

    /// <summary>
    /// All adds and removes are saved in one SaveChangesAsync at the end, so an exception before
    /// the save leaves the tenant's legacy rows untouched and the run can be repeated.
    /// </summary>
    public async Task Migrate(Guid tenantId)
    {
        // The context is disposed when Migrate exits, whether it returns or throws, so any adds
        // and removes queued but not yet saved are discarded with it.
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // Loads every legacy row for the tenant into memory at once; a tenant with none returns
        // before any logging or save.
        var adminPermissions = await db.AdministratorPartitionPrivileges.ToListAsync();

        if (adminPermissions.Count == 0)
            return;

        // The logged count covers every loaded row, including rows that will turn out to be
        // unmapped and stay, so on a rerun this message repeats for those leftover rows.
        _logger.LogInformation("Migrating {0} old permissions to new permission schema", adminPermissions.Count);

        // Each legacy row expands into one Privilege per mapped permission, keeping its
        // administrator and partition. For example, one "Manage_Holidays" row becomes four
        // Privilege rows with Allow true and Priority 2.
        foreach (var permission in adminPermissions)
        {
            // A null result means the name matched no mapping and is not an enum name either; that
            // legacy row is skipped and not removed, so it is tried again on the next run.
            var toAdd = MapOldPermission(permission.Permission);
            if (toAdd == null)
                continue;

            // Duplicate entries in a mapped list are added once, so "Manage_Users" produces a
            // single Users_Management_Picture_Delete privilege.
            foreach (var newPerm in toAdd.Distinct())
                db.Privileges.Add(new Privilege
                {
                    PermissionId = newPerm.ToString(),
                    AdministratorId = permission.AdministratorId,
                    PartitionId = permission.PartitionId,
                    Allow = true,
                    Priority = 2
                });

            // Removal happens only after the new rows are queued, so a legacy row leaves only when
            // it has been converted.
            db.AdministratorPartitionPrivileges.Remove(permission);
        }

        // Every queued Privilege insert and legacy removal is sent in this one call; if every
        // loaded row was unmapped, no changes are queued and the call writes nothing.
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Maps a legacy permission name to the new Permissions values it grants. Matching is exact and
    /// case-sensitive. The result is null when nothing matches, and it never comes back as an empty
    /// list.
    /// </summary>
    public List<Permissions>? MapOldPermission(string oldPermission)
    {
        // A C# string switch compares with exact ordinal equality, so a name with different casing
        // or extra spaces falls through to default. A null name also reaches default, where
        // Enum.TryParse returns false, so it gets the warning and a null result.
        switch (oldPermission)
        {
            case "Manage_Access_Privilege_Groups":
                // The four access-privilege permissions cover listing, CRUD, and floor and door
                // access, so one legacy row yields four Privilege rows.
                return new List<Permissions>
                {
                    Permissions.AccessPrivileges_Management_List,
                    Permissions.AccessPrivileges_Management_Crud,
                    Permissions.AccessPrivileges_Management_FloorAccess,
                    Permissions.AccessPrivileges_Management_DoorAccess,
                };

            case "Manage_Sites":
                // Five permissions are granted, so one "Manage_Sites" row becomes five Privilege
                // rows with the same administrator and partition.
                return new List<Permissions>
                {
                    Permissions.Sites_Management_List,
                    Permissions.Sites_Management_Crud,
                    Permissions.Sites_Management_EditUser,
                    Permissions.Sites_Management_DeleteUser,
                    Permissions.Sites_Management_Connect,
                };

            case "Manage_Users":
                // This list holds twelve entries but only eleven distinct values, so after Migrate
                // applies Distinct, one "Manage_Users" row yields eleven Privilege rows.
                return new List<Permissions>
                {
                    Permissions.Users_Management_List,
                    Permissions.Users_Management_Crud,
                    Permissions.Users_Management_Picture,
                    Permissions.Users_Management_Picture_Delete,
                    Permissions.Users_Management_Picture_Delete,
                    Permissions.Users_Management_Contact,
                    Permissions.Users_Management_SmartCard,
                    Permissions.Users_Management_StampSmartCard,
                    Permissions.Users_Management_FloorAssignment,
                    Permissions.Users_Management_DoorAssignment,
                    Permissions.Users_Management_ElevatorAssignment,
                    Permissions.Users_Management_UserGroup
                };

            case "Manage_Doors":
                // Seven door permissions are granted: list, CRUD, lock, unlock, pulse time,
                // reinitialize settings and user access.
                return new List<Permissions>
                {
                    Permissions.Doors_Management_List,
                    Permissions.Doors_Management_Crud,
                    Permissions.Doors_Management_Lock,
                    Permissions.Doors_Management_Unlock,
                    Permissions.Doors_Management_StartPulseTime,
                    Permissions.Doors_Management_ReinitializeSettings,
                    Permissions.Doors_Management_UserAccess,
                };

            case "Manage_Elevators":
                // These are the same seven actions as the door case, applied to elevators, with
                // the last two listed in a different order; the order has no effect on the rows
                // produced.
                return new List<Permissions>
                {
                    Permissions.Elevators_Management_List,
                    Permissions.Elevators_Management_Crud,
                    Permissions.Elevators_Management_Lock,
                    Permissions.Elevators_Management_Unlock,
                    Permissions.Elevators_Management_StartPulseTime,
                    Permissions.Elevators_Management_UserAccess,
                    Permissions.Elevators_Management_ReinitializeSettings,
                };

            case "Manage_Panels":
                // Eight panel permissions are granted, so one legacy row produces eight Privilege
                // rows.
                return new List<Permissions>
                {
                    Permissions.Panels_Management_List,
                    Permissions.Panels_Management_Crud,
                    Permissions.Panels_Management_Connect,
                    Permissions.Panels_Management_TimeSync,
                    Permissions.Panels_Management_SetTimeZone,
                    Permissions.Panels_Management_GetSetting,
                    Permissions.Panels_Management_SetLanSetting,
                    Permissions.Panels_Management_SetPasswordSetting,
                };

            case "Manage_Holidays":
                return new List<Permissions>
                {
                    Permissions.Holidays_Management_List,
                    Permissions.Holidays_Management_Crud,
                    Permissions.Holidays_Management_Copy,
                    Permissions.Holidays_Management_Sync
                };

            case "Manage_Door_TimeZones":
                // This case and the other time-zone and holiday cases below follow one pattern of
                // List, Crud, Copy and Sync, which gives four Privilege rows per legacy row.
                return new List<Permissions>
                {
                    Permissions.DoorTimeZones_Management_List,
                    Permissions.DoorTimeZones_Management_Crud,
                    Permissions.DoorTimeZones_Management_Copy,
                    Permissions.DoorTimeZones_Management_Sync
                };

            case "Manage_Floor_TimeZones":
                return new List<Permissions>
                {
                    Permissions.FloorTimeZones_Management_List,
                    Permissions.FloorTimeZones_Management_Crud,
                    Permissions.FloorTimeZones_Management_Copy,
                    Permissions.FloorTimeZones_Management_Sync
                };

            case "Manage_Door_Holiday_Groups":
                return new List<Permissions>
                {
                    Permissions.DoorHolidayGroups_Management_List,
                    Permissions.DoorHolidayGroups_Management_Crud,
                    Permissions.DoorHolidayGroups_Management_Copy,
                    Permissions.DoorHolidayGroups_Management_Sync
                };

            case "Manage_OneTimeRun_TimeZones":
                // Eight entries are granted: the four schedule actions, then the same four for the
                // IO variants, so one row yields eight Privilege rows.
                return new List<Permissions>
                {
                    Permissions.OneTimeRunTimeZones_Management_List,
                    Permissions.OneTimeRunTimeZones_Management_Crud,
                    Permissions.OneTimeRunTimeZones_Management_Copy,
                    Permissions.OneTimeRunTimeZones_Management_Sync,
                    Permissions.OneTimeRunTimeZones_Management_IO_List,
                    Permissions.OneTimeRunTimeZones_Management_IO_Crud,
                    Permissions.OneTimeRunTimeZones_Management_IO_Copy,
                    Permissions.OneTimeRunTimeZones_Management_IO_Sync
                };

            case "Manage_Door_Holiday_TimeZones":
                return new List<Permissions>
                {
                    Permissions.DoorHolidayTimeZones_Management_List,
                    Permissions.DoorHolidayTimeZones_Management_Crud,
                    Permissions.DoorHolidayTimeZones_Management_Copy,
                    Permissions.DoorHolidayTimeZones_Management_Sync
                };

            case "Manage_Floor_Holiday_TimeZones":
                return new List<Permissions>
                {
                    Permissions.FloorHolidayTimeZones_Management_List,
                    Permissions.FloorHolidayTimeZones_Management_Crud,
                    Permissions.FloorHolidayTimeZones_Management_Copy,
                    Permissions.FloorHolidayTimeZones_Management_Sync
                };

            case "Manage_Floor_Holiday_Groups":
                return new List<Permissions>
                {
                    Permissions.FloorHolidayGroups_Management_List,
                    Permissions.FloorHolidayGroups_Management_Crud,
                    Permissions.FloorHolidayGroups_Management_Copy,
                    Permissions.FloorHolidayGroups_Management_Sync
                };

            case "Manage_User_Holiday_Groups":
                return new List<Permissions>
                {
                    Permissions.UserHolidayGroups_Management_List,
                    Permissions.UserHolidayGroups_Management_Crud,
                    Permissions.UserHolidayGroups_Management_Copy,
                    Permissions.UserHolidayGroups_Management_Sync,
                };

            case "Manage_User_Holiday_TimeZones":
                return new List<Permissions>
                {
                    Permissions.UserHolidayTimeZones_Management_List,
                    Permissions.UserHolidayTimeZones_Management_Crud,
                    Permissions.UserHolidayTimeZones_Management_Copy,
                    Permissions.UserHolidayTimeZones_Management_Sync,
                };

            case "Manage_User_TimeZones":
                return new List<Permissions>
                {
                    Permissions.UserTimeZones_Management_List,
                    Permissions.UserTimeZones_Management_Crud,
                    Permissions.UserTimeZones_Management_Copy,
                    Permissions.UserTimeZones_Management_Sync,
                };

            case "Override_Door":
                // The door override maps to three permissions, all under the event-action area
                // (list, lock, unlock) and not the door management permissions.
                return new List<Permissions>
                {
                    Permissions.Filteration_Events_Actions_DoorOverride_List,
                    Permissions.Filteration_Events_Actions_DoorOverride_Lock,
                    Permissions.Filteration_Events_Actions_DoorOverride_Unlock
                };

            case "Manage_Cameras_And_Integration":
                // Four camera permissions are granted: list, CRUD, connect and disconnect.
                return new List<Permissions>
                {
                    Permissions.Cameras_IntegratedCameras_Management_List,
                    Permissions.Cameras_IntegratedCameras_Management_Crud,
                    Permissions.Cameras_IntegratedCameras_Management_Connect,
                    Permissions.Cameras_IntegratedCameras_Management_Disconnect
                };

            case "Manage_Input_TimeZones":
                return new List<Permissions>
                {
                    Permissions.InputTimeZones_Management_List,
                    Permissions.InputTimeZones_Management_Crud,
                    Permissions.InputTimeZones_Management_Copy,
                    Permissions.InputTimeZones_Management_Sync
                };

            case "Manage_Output_TimeZones":
                return new List<Permissions>
                {
                    Permissions.OutputTimeZones_Management_List,
                    Permissions.OutputTimeZones_Management_Crud,
                    Permissions.OutputTimeZones_Management_Copy,
                    Permissions.OutputTimeZones_Management_Sync
                };

            case "Manage_Device_Holiday_Groups":
                return new List<Permissions>
                {
                    Permissions.DeviceHolidayGroups_Management_List,
                    Permissions.DeviceHolidayGroups_Management_Crud,
                    Permissions.DeviceHolidayGroups_Management_Copy,
                    Permissions.DeviceHolidayGroups_Management_Sync
                };

            case "Manage_Input_Holiday_TimeZones":
                return new List<Permissions>
                {
                    Permissions.InputHolidayTimeZones_Management_List,
                    Permissions.InputHolidayTimeZones_Management_Crud,
                    Permissions.InputHolidayTimeZones_Management_Copy,
                    Permissions.InputHolidayTimeZones_Management_Sync
                };

            case "Manage_Output_Holiday_TimeZones":
                return new List<Permissions>
                {
                    Permissions.OutputHolidayTimeZones_Management_List,
                    Permissions.OutputHolidayTimeZones_Management_Crud,
                    Permissions.OutputHolidayTimeZones_Management_Copy,
                    Permissions.OutputHolidayTimeZones_Management_Sync
                };

            // This legacy name maps only to the user-group permission, the same one "Manage_Users"
            // also grants.
            case "Manage_APB":
                // The legacy row keeps its own administrator and partition, so this produces one
                // Privilege row even for an administrator who also holds "Manage_Users" in that
                // partition; Migrate does not check for Privilege rows that already exist.
                return new List<Permissions>
                {
                    Permissions.Users_Management_UserGroup
                };

            case "Manage_Notification_Rules":
                // Three notification-rule permissions are granted: list, CRUD and run.
                return new List<Permissions>()
                {
                    Permissions.Alerts_NotificationRules_Management_List,
                    Permissions.Alerts_NotificationRules_Management_Crud,
                    Permissions.Alerts_NotificationRules_Management_Run,
                };

            case "Execute_Normal_Security_ActionPlans":
                // This is the only named case that maps to a single permission outside the
                // Management groups.
                return new List<Permissions>()
                {
                    Permissions.Actions_ActionPlans
                };

            case "Manage_Maps":
                // The map actions end with Delete where most other groups end with Sync, so a
                // "Manage_Maps" row yields four rows: List, Crud, Copy and Delete.
                return new List<Permissions>
                {
                    Permissions.Maps_Management_List,
                    Permissions.Maps_Management_Crud,
                    Permissions.Maps_Management_Copy,
                    Permissions.Maps_Management_Delete
                };

            // Names with no explicit case are accepted if they already parse as a Permissions
            // member, so rows already written in the new naming carry over unchanged as a single
            // permission.
            default:
                // Enum.TryParse also accepts numeric strings, and integer-looking names map to the
                // enum value with that number even when no member is defined for it.
                if (!Enum.TryParse<Permissions>(oldPermission, out var perm))
                {
                    // This is the only path that returns null. The raw name is logged as a
                    // structured value, so repeated runs log one warning per leftover row.
                    _logger.LogWarning("Failed to map old permission {oldPermission} to new permission list", oldPermission);
                    return null;
                }

                // Migrate writes the result back with ToString. For example, a row named "5" that
                // matches a defined member is stored as that member's name, while a number with no
                // member is stored as the digits "5".
                return new List<Permissions> { perm };
        }
    }
}
