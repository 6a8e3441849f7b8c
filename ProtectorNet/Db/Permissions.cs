/*
 * Declares every administrator permission as an enum member and attaches its metadata through
 * attributes: a Permission attribute with scope, category and, for most members, a target actor
 * and an icon name, plus optional PermissionPrerequisites, PermissionSubstitutes and VendorFeature
 * attributes. No member has an explicit value, so C# numbers them from zero in declaration order,
 * and a member's position is the number persisted for it. Attribute arguments name other members
 * of this same enum, often ones declared further down, which C# allows because enum members are
 * compile-time constants. Nothing executes here; the attributes are metadata that code reads
 * through reflection.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db;

/// <summary>
/// Enumeration of permission to perform certain actions in the application.
/// 
/// -> Numerical values should never change once used in the DB.
/// </summary>
public enum Permissions
{
    /// <summary>
    /// First member, so its stored value is 0. Counting on by one per member gives View_Partitions
    /// 5, View_Sites 9 and View_Users 23, and inserting or removing a member anywhere above another
    /// renumbers it. Both attribute lists apply to View_Access_Privilege_Groups even though a
    /// comment and a blank line sit between them and the member. PermissionSubstitutesAttribute is
    /// the same attribute written elsewhere as PermissionSubstitutes, because C# lets the Attribute
    /// suffix be omitted.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "eye")]
    [PermissionSubstitutesAttribute(
        Permissions.Reporting_UserActivity,
        Permissions.Add_Users,
        Permissions.View_Users,
        Permissions.Reporting_UserList,
        Permissions.Edit_ActionPlans,
        Permissions.Reporting_Configuration,
        Permissions.Reporting_UserList,
        Permissions.View_User_Holiday_Groups,
        Permissions.Request_Visits,
        Permissions.Approve_Visits,
        Permissions.Edit_Visits
    )]

    // access privilege groups 
    View_Access_Privilege_Groups,
    /// <summary>
    /// Value 1. Unlike the Edit and Delete entries beside it, this one is declared with Partition
    /// scope, the pattern most Add_ members follow in this enum, and it names
    /// View_Access_Privilege_Groups as its prerequisite.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "plus")]
    [PermissionPrerequisites(Permissions.View_Access_Privilege_Groups)]
    Add_Access_Privilege_Groups,
    /// <summary>
    /// Value 2, with Actor scope like the View entry and the same single prerequisite. The eye,
    /// plus, pencil-alt and trash strings repeat across almost every resource group, so a given
    /// icon follows the kind of action across groups.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "pencil-alt")]
    [PermissionPrerequisites(Permissions.View_Access_Privilege_Groups)]
    Edit_Access_Privilege_Groups,
    /// <summary>
    /// Value 3. Every Add, Edit and Delete entry in this group carries the same
    /// PermissionPrerequisites attribute naming View_Access_Privilege_Groups; only the access
    /// privilege group, site and user groups use prerequisites at all.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "trash")]
    [PermissionPrerequisites(Permissions.View_Access_Privilege_Groups)]
    Delete_Access_Privilege_Groups,
    /// <summary>
    /// Value 4. Carries no prerequisite attribute, unlike its three neighbours; its link to users
    /// comes from View_Users, whose substitute list includes this member.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "users")]
    Manage_Access_Privilege_Group_Membership,

    // partitions
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Partition, "eye")]
    [PermissionSubstitutesAttribute(
        Permissions.Add_Access_Privilege_Groups,
        Permissions.Add_Camera_Systems,
        Permissions.Add_Device_Holiday_Groups,
        Permissions.Add_Door_Holiday_Groups,
        Permissions.Add_Door_Holiday_TimeZones,
        Permissions.Add_Door_OneTimeRuns,
        Permissions.Add_Floor_OneTimeRuns,
        Permissions.Add_Door_TimeZones,
        Permissions.Add_Floor_Holiday_Groups,
        Permissions.Add_Floor_Holiday_TimeZones,
        Permissions.Add_Floor_TimeZones,
        Permissions.Add_Holidays,
        Permissions.Add_Input_Holiday_TimeZones,
        Permissions.Add_Input_TimeZones,
        Permissions.Add_Maps,
        Permissions.View_Maps,
        Permissions.Add_Output_Holiday_TimeZones,
        Permissions.Add_Output_TimeZones,
        Permissions.Acknowledge_Alert,
        Permissions.Reporting_Configuration,
        Permissions.Reporting_APB,
        Permissions.Reporting_UserList,
        Permissions.Add_Sites,
        Permissions.Add_User_Holiday_Groups,
        Permissions.Add_User_Holiday_TimeZones,
        Permissions.Add_User_TimeZones,
        Permissions.Add_Users,
        Permissions.Edit_Users,
        Permissions.View_Users,
        Permissions.View_Map_Viewer,
        Permissions.Edit_ActionPlans,
        Permissions.View_Notification_Settings,
        Permissions.Reporting_Notifications,
        Permissions.Reporting_AdministrativeLog,
        Permissions.Request_Visits,
        Permissions.Approve_Visits,
        Permissions.Manage_Rooms)]
    View_Partitions,
    /// <summary>
    /// Value 6. The View_Partitions entry above (value 5) has the longest substitute list in the
    /// enum, spanning Add_ members for schedules, holidays, maps, sites and users plus reporting
    /// and visit members. Add_Partitions itself uses Global scope, as do Add_Administrators,
    /// Add_CustomFields and both dashboard Add_ entries, where most other Add_ members use
    /// Partition scope.
    /// </summary>
    [Permission(PermissionScope.Global, PermissionCategory.System, PermissionActor.Partition, "plus")]
    Add_Partitions,
    /// <summary>
    /// Value 7. No PermissionPrerequisites attribute ties the partition Edit and Delete entries to
    /// View_Partitions.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Partition, "pencil-alt")]
    Edit_Partitions,
    /// <summary>
    /// Value 8, the last partition entry; View_Sites follows at 9.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Partition, "trash")]
    Delete_Partitions,

    // sites
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "eye")]
    [PermissionSubstitutesAttribute(
        Permissions.Add_Access_Privilege_Groups,
        Permissions.View_Access_Privilege_Groups,
        Permissions.Add_Doors,
        Permissions.View_Doors,
        Permissions.Add_Elevators,
        Permissions.View_Elevators,
        Permissions.Add_Maps,
        Permissions.View_Maps,
        Permissions.Edit_Maps,
        Permissions.Add_Panels,
        Permissions.View_Panels,
        Permissions.Reporting_IO,
        Permissions.Reporting_DoorActivity,
        Permissions.Reporting_ElevatorActivity,
        Permissions.Reporting_FloorActivity,
        Permissions.Reporting_UserActivity,
        Permissions.Reporting_RENBELIXAlarmActivity,
        Permissions.Reporting_APB,
        Permissions.Reporting_UserTimeTracking,
        Permissions.Reporting_CameraActivity,
        Permissions.View_Map_Viewer,
        Permissions.Edit_ActionPlans,
        Permissions.View_AlarmPanels,
        Permissions.View_AlarmPartitions,
        Permissions.Override_Door_UntilResumed,
        Permissions.Override_Door_NextSchedule,
        Permissions.Override_Door_TimedOverride,
        Permissions.Override_Door_Resume,
        Permissions.View_Status,
        Permissions.View_Partitions,
        Permissions.Add_Intercoms,
        Permissions.Add_Apartments)]
    View_Sites,
    /// <summary>
    /// Value 10, with Partition scope and View_Sites as its prerequisite. The View_Sites entry
    /// above lists View_Partitions among its substitutes, and View_Partitions in turn lists
    /// Add_Sites, so the two groups reference each other through their attributes.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.Site, "plus")]
    [PermissionPrerequisites(Permissions.View_Sites)]
    Add_Sites,
    /// <summary>
    /// Value 11. Every site entry after View_Sites repeats the same View_Sites prerequisite.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "pencil-alt")]
    [PermissionPrerequisites(Permissions.View_Sites)]
    Edit_Sites,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "trash")]
    [PermissionPrerequisites(Permissions.View_Sites)]
    Delete_Sites,
    /// <summary>
    /// Value 13. Anti-passback appears at three levels as separate members: this site-level one,
    /// Manage_Users_AntiPassback at 32 and Manage_Door_AntiPassback at 38, all with the user-times
    /// icon.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "user-times")]
    [PermissionPrerequisites(Permissions.View_Sites)]
    Manage_Site_AntiPassback,

    // engage sites
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.EngageSite, "eye")]
    View_EngageSites,
    /// <summary>
    /// Value 15. The engage site group (14 to 17) has no prerequisite or substitute attributes, and
    /// no other member lists any of its members.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.EngageSite, "plus")]
    Add_EngageSites,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.EngageSite, "pencil-alt")]
    Edit_EngageSites,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.EngageSite, "trash")]
    Delete_EngageSites,

    // dsr sites
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.DSRSite, "eye")]
    View_DSR,
    /// <summary>
    /// The DSR group holds values 18 to 21, and none of its members appear in any other member's
    /// attribute lists.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.DSRSite, "plus")]
    Add_DSR,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.DSRSite, "pencil-alt")]
    Edit_DSR,
    /// <summary>
    /// Value 21. View_AccessPoints, next at 22, is the only member with the DSRAccessPoint actor
    /// and has no Add, Edit or Delete counterpart.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.DSRSite, "trash")]
    Delete_DSR,

    // access points
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.DSRAccessPoint, "eye")]
    View_AccessPoints,

    // users
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "eye")]
    [PermissionSubstitutes(
        Permissions.Reporting_UserActivity,
        Permissions.Reporting_UserList,
        Permissions.Manage_Access_Privilege_Group_Membership,
        Permissions.Edit_ActionPlans,
        Permissions.View_Notification_Settings,
        Permissions.Request_Visits,
        Permissions.Approve_Visits,
        Permissions.Edit_Visits,
        Permissions.Reporting_UserTimeTracking,
        Permissions.View_Apartments,
        Permissions.View_Forward_Lists,
        Permissions.Add_Apartments)]
    View_Users,
    /// <summary>
    /// Value 24. The View_Users entry above (23) names Manage_Access_Privilege_Group_Membership,
    /// visit, apartment and forward list members as substitutes, and View_CustomFields later names
    /// View_Users itself as one of its own.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.User, "plus")]
    [PermissionPrerequisites(Permissions.View_Users)]
    Add_Users,
    /// <summary>
    /// Value 25. From here to Manage_Users_AntiPassback every user entry has Actor scope and
    /// View_Users as its single prerequisite.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "pencil-alt")]
    [PermissionPrerequisites(Permissions.View_Users)]
    Edit_Users,

    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "trash")]
    [PermissionPrerequisites(Permissions.View_Users)]
    Delete_Users,

    /// <summary>
    /// Value 27. This per-user permission sits under the User actor and is a separate value from
    /// the View_CustomFields to Delete_CustomFields group at 182 to 185, which targets the
    /// CustomField actor.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "tags")]
    [PermissionPrerequisites(Permissions.View_Users)]
    Manage_Users_Custom_Fields,

    /// <summary>
    /// Values 28 to 30 are the image, credential and action members; each has its own icon string
    /// and the same View_Users prerequisite.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "camera")]
    [PermissionPrerequisites(Permissions.View_Users)]
    Manage_Users_Images,

    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "id-card")]
    [PermissionPrerequisites(Permissions.View_Users)]
    Manage_Users_Credentials,

    /// <summary>
    /// Value 30. Manage_Users_Actions is listed as a substitute by View_Doors, View_Elevators and
    /// View_Panels, so device groups reference it as well as the user group.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "bolt")]
    [PermissionPrerequisites(Permissions.View_Users)]
    Manage_Users_Actions,

    /// <summary>
    /// Value 31. Viewing PINs is its own member rather than part of View_Users, and it still names
    /// View_Users as its prerequisite.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "hashtag")]
    [PermissionPrerequisites(Permissions.View_Users)]
    View_Users_PINs,

    /// <summary>
    /// Value 32. The only user entry carrying both a prerequisite and a substitute attribute; its
    /// substitute Reporting_APB is declared much later at 159 and carries the AntiPassback
    /// VendorFeature flag.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "user-times")]
    [PermissionPrerequisites(Permissions.View_Users)]
    [PermissionSubstitutes(Permissions.Reporting_APB)]
    Manage_Users_AntiPassback,


    // doors
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "eye")]
    [PermissionSubstitutes(
        Permissions.Override_Door_CrisisLevel,
        Permissions.Override_Door_UntilResumed,
        Permissions.Override_Door_NextSchedule,
        Permissions.Override_Door_TimedOverride,
        Permissions.Override_Door_Resume,
        Permissions.Pulse_Door,
        Permissions.Reporting_DoorActivity,
        Permissions.Reporting_Configuration,
        Permissions.View_Access_Privilege_Groups,
        Permissions.View_Panels,
        Permissions.Add_Door_OneTimeRuns,
        Permissions.Add_Access_Privilege_Groups,
        Permissions.Edit_Access_Privilege_Groups,
        Permissions.View_Cameras,
        Permissions.Edit_Maps,
        Permissions.View_Maps,
        Permissions.View_Status,
        Permissions.Manage_Users_Actions,
        Permissions.Edit_ActionPlans,
        Permissions.Add_ActionTriggers,
        Permissions.Edit_ActionTriggers,
        Permissions.View_Health_Status,
        Permissions.View_Notification_Settings,
        Permissions.View_Door_Holiday_Groups,
        Permissions.Add_Intercoms,
        Permissions.View_Intercoms)]
    View_Doors,
    /// <summary>
    /// Value 34. The View_Doors entry above (33) lists Pulse_Door, Override_Door_CrisisLevel and
    /// the UntilResumed, NextSchedule, TimedOverride and Resume overrides as substitutes, but not
    /// Lockdown, Unlock or the credential-mode overrides. No door entry carries a prerequisite
    /// attribute.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Door, "plus")]
    Add_Doors,
    /// <summary>
    /// Value 35, with Actor scope. Edit_Doors is a substitute of View_Door_TimeZones and
    /// View_Door_Holiday_Groups, both declared later.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "pencil-alt")]
    Edit_Doors,

    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "trash")]
    Delete_Doors,

    /// <summary>
    /// Value 37. Readers are managed separately for doors here and for elevators at
    /// Manage_Elevator_Reader (51); both use the id-card icon that Manage_Users_Credentials also
    /// uses.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "id-card")]
    Manage_Door_Readers,

    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "user-times")]
    Manage_Door_AntiPassback,

    /// <summary>
    /// Value 39. Listed as a substitute by View_Camera_Systems, so the camera-system group
    /// references this door member.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "video")]
    Manage_Door_Cameras,

    // card templates
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.CardTemplate, "eye")]
    View_CardTemplates,
    /// <summary>
    /// Value 41. The card template group is declared View, Edit, Delete, Add, so Edit is 41, Delete
    /// 42 and Add_CardTemplates 43; values track declaration order, not the View, Add, Edit, Delete
    /// order used by most other groups.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.CardTemplate, "pencil-alt")]
    Edit_CardTemplates,
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.CardTemplate, "trash")]
    Delete_CardTemplates,
    /// <summary>
    /// Value 43, with Partition scope like the other Add_ entries even though it is declared last
    /// in its group.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.CardTemplate, "plus")]
    Add_CardTemplates,

    // template images
    [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.CardTemplateImage, "eye")]
    View_TemplateImages,
    /// <summary>
    /// Value 45. Both template image entries use Partition scope, including the eye-icon
    /// View_TemplateImages at 44, while View_ entries elsewhere mostly use Actor scope.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.CardTemplateImage, "trash")]
    Delete_TemplateImages,

    // elevators
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "eye")]
    [PermissionSubstitutes(
        Permissions.Reporting_ElevatorActivity,
        Permissions.Reporting_FloorActivity,
        Permissions.Reporting_Configuration,
        Permissions.View_Access_Privilege_Groups,
        Permissions.Add_Access_Privilege_Groups,
        Permissions.Edit_Access_Privilege_Groups,
        Permissions.View_Cameras,
        Permissions.Edit_Maps,
        Permissions.View_Maps,
        Permissions.Add_Floor_OneTimeRuns,
        Permissions.View_Status,
        Permissions.Manage_Users_Actions,
        Permissions.Edit_ActionPlans,
        Permissions.Add_ActionTriggers,
        Permissions.Edit_ActionTriggers,
        Permissions.View_Health_Status,
        Permissions.View_Floor_Holiday_Groups,
         Permissions.View_Intercoms,
        Permissions.Add_Intercoms)]

    View_Elevators,
    /// <summary>
    /// Value 47. The View_Elevators entry above (46) mirrors much of the View_Doors substitute
    /// list, swapping door-specific members for Add_Floor_OneTimeRuns, View_Floor_Holiday_Groups
    /// and the elevator and floor activity reports.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Elevator, "plus")]
    Add_Elevators,

    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "pencil-alt")]
    Edit_Elevators,

    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "trash")]
    Delete_Elevators,

    /// <summary>
    /// Value 50. Floors are managed through this elevator member with the sitemap icon; floor
    /// overrides and reporting use the Floor actor at Override_Floor (143) and
    /// Reporting_FloorActivity (152).
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "sitemap")]
    Manage_Elevator_Floors,

    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "id-card")]
    Manage_Elevator_Reader,

    /// <summary>
    /// Value 52. Unlike Manage_Door_Cameras, this entry has its own substitute attribute naming
    /// View_Cameras; both camera members are in turn listed by View_Camera_Systems.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "video")]
    [PermissionSubstitutes(
        Permissions.View_Cameras)]
    Manage_Elevator_Cameras,

    // panels
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Doors,
        Permissions.View_Doors,
        Permissions.Add_Elevators,
        Permissions.View_Elevators,
        Permissions.Edit_Maps,
        Permissions.View_Maps,
        Permissions.Reporting_IO,
        Permissions.View_Status,
        Permissions.Manage_Users_Actions,
        Permissions.Edit_ActionPlans,
        Permissions.Reporting_Configuration,
        Permissions.Reporting_IO,
        Permissions.Reporting_UserTimeTracking,
        Permissions.Reporting_DoorActivity,
        Permissions.Reporting_UserActivity,
        Permissions.Reporting_FloorActivity,
        Permissions.Reporting_ElevatorActivity,
        Permissions.Reporting_RENBELIXAlarmActivity,
        Permissions.Reporting_UserActivity,
        Permissions.Reporting_CameraActivity,
        Permissions.Add_ActionTriggers,
        Permissions.Edit_ActionTriggers,
        Permissions.Add_Access_Privilege_Groups,
        Permissions.View_Access_Privilege_Groups,
        Permissions.View_Health_Status,
        Permissions.View_Notification_Settings,
        Permissions.View_Device_Holiday_Groups,
        Permissions.Edit_Door_Holiday_Groups,
        Permissions.Edit_Floor_Holiday_Groups,
        Permissions.Edit_Device_Holiday_Groups)]
    View_Panels,
    /// <summary>
    /// Value 54. The View_Panels entry above (53) lists substitutes across doors, elevators, maps,
    /// action triggers, the activity reports and the device, door and floor holiday groups.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Panel, "plus")]
    Add_Panels,

    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "pencil-alt")]
    Edit_Panels,

    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "trash")]
    Delete_Panels,

    /// <summary>
    /// Value 57. Manage_Panel_IO is named as a substitute by View_Input_TimeZones,
    /// View_Output_TimeZones and View_Device_Holiday_Groups.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "cogs")]
    Manage_Panel_IO,

    /// <summary>
    /// Value 58, with the key icon that Manage_Licensing also uses.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "key")]
    Manage_Panel_Password,

    /// <summary>
    /// Value 59. Panel commands are a separate value from Override_Input, Override_Output and
    /// Disengage_Emergency_Alarm, which are declared later under the Special category.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "bolt")]
    Perform_Panel_Commands,

    /// <summary>
    /// Value 60. Firmware update is a distinct member from Update_Panel (148), which the
    /// View_Status entry lists as its substitute.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "cogs")]
    Update_Panel_Firmware,

    // time zones
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Doors,
        Permissions.View_Doors,
        Permissions.Edit_Doors,
        Permissions.Edit_ActionPlans,
        Permissions.Reporting_Configuration)]
    View_Door_TimeZones,

    /// <summary>
    /// Value 62. The View_Door_TimeZones entry above (61) begins the Scheduling category, and its
    /// substitutes are door, action plan and configuration report members.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "plus")]
    Add_Door_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "pencil-alt")]
    Edit_Door_TimeZones,

    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "trash")]
    Delete_Door_TimeZones,

    /// <summary>
    /// Value 65. Mirrors View_Door_TimeZones for floors, naming View_Elevators and Edit_Elevators
    /// in place of the door members.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Elevators,
        Permissions.Edit_Elevators,
        Permissions.Edit_ActionPlans,
        Permissions.Reporting_Configuration)]
    View_Floor_TimeZones,

    /// <summary>
    /// Value 66, the first of the floor time zone Add, Edit and Delete entries at 66 to 68.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "plus")]
    Add_Floor_TimeZones,

    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "pencil-alt")]
    Edit_Floor_TimeZones,

    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "trash")]
    Delete_Floor_TimeZones,

    /// <summary>
    /// Value 69. The door and floor one-time-run groups (69 to 76) carry no substitute attributes;
    /// Add_Door_OneTimeRuns is listed by View_Doors and View_Partitions, and Add_Floor_OneTimeRuns
    /// by View_Elevators and View_Partitions.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "eye")]
    View_Door_OneTimeRuns,
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "plus")]
    Add_Door_OneTimeRuns,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "pencil-alt")]
    Edit_Door_OneTimeRuns,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "trash")]
    Delete_Door_OneTimeRuns,

    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "eye")]
    View_Floor_OneTimeRuns,
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "plus")]
    Add_Floor_OneTimeRuns,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "pencil-alt")]
    Edit_Floor_OneTimeRuns,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "trash")]
    Delete_Floor_OneTimeRuns,

    // user time zones 
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Access_Privilege_Groups,
        Permissions.View_Access_Privilege_Groups,
        Permissions.Edit_Access_Privilege_Groups,
        Permissions.Edit_ActionPlans,
        Permissions.Reporting_Configuration)]
    View_User_TimeZones,

    /// <summary>
    /// Value 78. The View_User_TimeZones entry above (77) names access privilege group members as
    /// substitutes rather than user members.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "plus")]
    Add_User_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "pencil-alt")]
    Edit_User_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "trash")]
    Delete_User_TimeZones,

    /// <summary>
    /// Value 81. Input and output time zones use separate actors and groups, at 81 to 84 and 85 to
    /// 88, with identical substitute lists of View_Panels and Manage_Panel_IO.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Panels,
        Permissions.Manage_Panel_IO)]
    View_Input_TimeZones,
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "plus")]
    Add_Input_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "pencil-alt")]
    Edit_Input_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "trash")]
    Delete_Input_TimeZones,

    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Panels,
        Permissions.Manage_Panel_IO)]
    View_Output_TimeZones,
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "plus")]
    Add_Output_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "pencil-alt")]
    Edit_Output_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "trash")]
    Delete_Output_TimeZones,

    /// <summary>
    /// Value 89, the first member in the Holidays category; every holiday group and holiday time
    /// zone entry through 128 shares that category.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.Holiday, "eye")]
    View_Holidays,
    /// <summary>
    /// Value 90. Add_Holidays appears among the substitutes of every holiday group and holiday time
    /// zone View_ entry that follows.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.Holiday, "plus")]
    Add_Holidays,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.Holiday, "pencil-alt")]
    Edit_Holidays,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.Holiday, "trash")]
    Delete_Holidays,

    // door groups
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Doors,
        Permissions.View_Doors,
        Permissions.Edit_Doors,
        Permissions.View_Holidays,
        Permissions.Add_Holidays,
        Permissions.Edit_Holidays)]
    View_Door_Holiday_Groups,
    /// <summary>
    /// Value 94. The View_Door_Holiday_Groups entry above (93) lists door and holiday members, and
    /// View_Doors lists View_Door_Holiday_Groups, so each names the other.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "plus")]
    Add_Door_Holiday_Groups,
    /// <summary>
    /// Value 95. Edit_Door_Holiday_Groups is a substitute of View_Panels, as is
    /// Edit_Floor_Holiday_Groups at 103.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "pencil-alt")]
    Edit_Door_Holiday_Groups,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "trash")]
    Delete_Door_Holiday_Groups,

    /// <summary>
    /// Value 97. The door, floor and user holiday time zone View_ entries share the same
    /// substitutes: the three holiday members plus Reporting_Configuration.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Holidays,
        Permissions.View_Holidays,
        Permissions.Edit_Holidays,
        Permissions.Reporting_Configuration)]
    View_Door_Holiday_TimeZones,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "plus")]
    Add_Door_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "pencil-alt")]
    Edit_Door_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "trash")]
    Delete_Door_Holiday_TimeZones,


    /// <summary>
    /// Value 101. Lists View_Elevators and Edit_Elevators where the door variant lists door
    /// members, and View_Elevators names this member in return.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Holidays,
        Permissions.Edit_Holidays,
        Permissions.View_Holidays,
        Permissions.View_Elevators,
        Permissions.Edit_Elevators)]
    View_Floor_Holiday_Groups,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "plus")]
    Add_Floor_Holiday_Groups,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "pencil-alt")]
    Edit_Floor_Holiday_Groups,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "trash")]
    Delete_Floor_Holiday_Groups,

    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Holidays,
        Permissions.View_Holidays,
        Permissions.Edit_Holidays,
        Permissions.Reporting_Configuration)]
    View_Floor_Holiday_TimeZones,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "plus")]
    Add_Floor_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "pencil-alt")]
    Edit_Floor_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "trash")]
    Delete_Floor_Holiday_TimeZones,

    /// <summary>
    /// Value 109. Its substitutes include Add_Access_Privilege_Groups and
    /// View_Access_Privilege_Groups rather than user members, and View_Access_Privilege_Groups
    /// names this member in return.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Access_Privilege_Groups,
        Permissions.View_Access_Privilege_Groups,
        Permissions.Add_Holidays,
        Permissions.Edit_Holidays,
        Permissions.View_Holidays)]
    View_User_Holiday_Groups,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "plus")]
    Add_User_Holiday_Groups,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "pencil-alt")]
    Edit_User_Holiday_Groups,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "trash")]
    Delete_User_Holiday_Groups,

    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Holidays,
        Permissions.Edit_Holidays,
        Permissions.View_Holidays,
        Permissions.Reporting_Configuration)]
    View_User_Holiday_TimeZones,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "plus")]
    Add_User_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "pencil-alt")]
    Edit_User_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "trash")]
    Delete_User_Holiday_TimeZones,

    /// <summary>
    /// Value 117. The substitutes include View_Panels and Manage_Panel_IO, and View_Panels names
    /// both View_Device_Holiday_Groups and Edit_Device_Holiday_Groups.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Holidays,
        Permissions.View_Holidays,
        Permissions.View_Panels,
        Permissions.Manage_Panel_IO)]
    View_Device_Holiday_Groups,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "plus")]
    Add_Device_Holiday_Groups,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "pencil-alt")]
    Edit_Device_Holiday_Groups,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "trash")]
    Delete_Device_Holiday_Groups,

    /// <summary>
    /// Value 121. The input and output holiday time zone groups (121 to 128) list only Add_Holidays
    /// and View_Holidays as substitutes.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Holidays,
        Permissions.View_Holidays)]
    View_Input_Holiday_TimeZones,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "plus")]
    Add_Input_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "pencil-alt")]
    Edit_Input_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "trash")]
    Delete_Input_Holiday_TimeZones,

    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_Holidays,
        Permissions.View_Holidays)]
    View_Output_Holiday_TimeZones,
    [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "plus")]
    Add_Output_Holiday_TimeZones,
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "pencil-alt")]
    Edit_Output_Holiday_TimeZones,
    /// <summary>
    /// Value 128, the last holiday member; Pulse_Door follows at 129.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "trash")]
    Delete_Output_Holiday_TimeZones,

    // override actions
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Pulse_Door,
    /// <summary>
    /// Value 130. Pulse_Door (129) and the door override members through Override_Door_CrisisLevel
    /// (142) pass no icon string and share the OverrideDoor category and Door actor.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_Lockdown,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_Unlock,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_Card,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_Pin,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_CardOrPin,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_CardAndPin,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_FirstCredentialIn,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_DualCredential,
    /// <summary>
    /// Value 138. This and the next three members, through Override_Door_Resume at 141, are
    /// substitutes of both View_Doors and View_Sites; Pulse_Door and Override_Door_CrisisLevel are
    /// listed only by View_Doors, and Lockdown, Unlock and the credential-mode members by neither.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_UntilResumed,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_NextSchedule,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_TimedOverride,
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_Resume,
    /// <summary>
    /// Value 142, the last OverrideDoor member. Override_Floor, Override_Input and Override_Output
    /// that follow use the Special category with their own actors.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.OverrideDoor, PermissionActor.Door)]
    Override_Door_CrisisLevel,
    [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Floor)]
    Override_Floor,
    [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Input)]
    Override_Input,
    [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Output)]
    Override_Output,
    /// <summary>
    /// Value 146. Uses the Panel actor under the Special category, as do View_Status and
    /// Update_Panel after it.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Panel)]
    Disengage_Emergency_Alarm,
    /// <summary>
    /// Value 147. View_Status is listed as a substitute by the site, door, elevator, panel, camera
    /// system, alarm panel, biometric integration and intercom View_ entries, and it names
    /// Update_Panel as its own substitute.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Panel)]
    [PermissionSubstitutes(
        Permissions.Update_Panel
    )]
    View_Status,
    /// <summary>
    /// Value 148, the last Special member; reporting members start at 149.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Panel)]
    Update_Panel,

    // reports
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.User)]
    Reporting_UserList,
    /// <summary>
    /// Value 150. Reporting members have the Reporting category and no icon. Those with Actor scope
    /// name an actor, while Reporting_Configuration, Reporting_IO, Reporting_AlertHistory and
    /// Reporting_Notifications use Partition scope and pass only two arguments.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Door)]
    Reporting_DoorActivity,
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.User)]
    Reporting_UserActivity,
    /// <summary>
    /// Value 152. VendorFeature may come before or after Permission, because attribute order does
    /// not matter when attributes are looked up by type. Reporting_ElevatorActivity at 158 carries
    /// the same Elevators flag.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.Elevators)]
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Floor)]
    Reporting_FloorActivity,
    /// <summary>
    /// Value 153. Reporting_Configuration is one of the most often named substitutes, appearing in
    /// the lists of access privilege groups, partitions, doors, elevators, panels and most time
    /// zone and holiday time zone View_ entries.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
    Reporting_Configuration,
    [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
    Reporting_IO,
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.User)]
    Reporting_UserTimeTracking,
    /// <summary>
    /// Value 156. It carries the ActionControlEngine flag, like the action trigger members and most
    /// action plan members at 215 to 224.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.ActionPlan)]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Reporting_ActionPlans,
    [Permission(PermissionScope.Partition, PermissionCategory.Reporting, null)]
    Reporting_MonitoringModule,
    [VendorFeature(VendorFeatureFlags.Elevators)]
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Elevator, null)]
    Reporting_ElevatorActivity,
    /// <summary>
    /// Value 159, carrying the AntiPassback flag; it is a substitute of View_Partitions, View_Sites
    /// and Manage_Users_AntiPassback.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.AntiPassback)]
    [Permission(PermissionScope.Partition, PermissionCategory.Reporting, null)]
    Reporting_APB,
    [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
    Reporting_AlertHistory,
    [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
    Reporting_Notifications,
    /// <summary>
    /// Value 162. Uses the Administrator actor and is named as a substitute by View_Administrators
    /// and View_Partitions.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Administrator, null)]
    Reporting_AdministrativeLog,
    /// <summary>
    /// Value 163. It carries the RENBELIX flag, as do the alarm members at 231 to 235, and targets the
    /// AlarmPartition actor.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.RENBELIX)]
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.AlarmPartition, null)]
    Reporting_RENBELIXAlarmActivity,
    /// <summary>
    /// Value 164, the last reporting member; View_Cameras, View_Camera_Systems, View_Sites and
    /// View_Panels list it as a substitute.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Camera, null)]
    Reporting_CameraActivity,

    // camera systems
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Cameras,
        Permissions.Edit_Maps,
        Permissions.Edit_ActionPlans,
        Permissions.View_Maps,
        Permissions.Manage_Door_Cameras,
        Permissions.Manage_Elevator_Cameras,
        Permissions.View_Status,
        Permissions.Reporting_CameraActivity,
        Permissions.Add_Intercoms)]
    View_Camera_Systems,
    /// <summary>
    /// Value 166. The View_Camera_Systems entry above (165) uses the CameraIntegrator actor and
    /// lists View_Cameras, the door and elevator camera members, maps and Add_Intercoms as
    /// substitutes.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "plus")]
    Add_Camera_Systems,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "pencil-alt")]
    Edit_Camera_Systems,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "trash")]
    Delete_Camera_Systems,

    // cameras
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Camera, "video")]
    [PermissionSubstitutes(
        Permissions.View_Maps,
        Permissions.Reporting_CameraActivity)]
    View_Cameras,
    /// <summary>
    /// Value 170. View_Cameras (169) uses the video icon rather than eye, and its substitutes are
    /// View_Maps and Reporting_CameraActivity.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Camera, "arrows-right")]
    Control_Camera_PTZ,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Camera, "star")]
    Manage_Camera_Presets,

    // maps
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "eye")]
    View_Maps,
    /// <summary>
    /// Value 173. The map group (172 to 176) has no attributes beyond Permission, but View_Maps,
    /// Add_Maps, Edit_Maps and View_Map_Viewer all appear in other members' substitute lists.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.Map, "plus")]
    Add_Maps,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "pencil-alt")]
    Edit_Maps,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "trash")]
    Delete_Maps,
    /// <summary>
    /// Value 176. It is a separate member from View_Maps and uses the map icon.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "map")]
    View_Map_Viewer,

    // admins / global security
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Administrator, "eye")]
    [PermissionSubstitutes(
        Permissions.Edit_ActionPlans,
        Permissions.Reporting_AdministrativeLog,
        Permissions.Reporting_AlertHistory,
        Permissions.View_Forward_Lists)]
    View_Administrators,
    /// <summary>
    /// Value 178, with Global scope. The View_Administrators entry above (177) lists
    /// Edit_ActionPlans, the administrative log and alert history reports, and View_Forward_Lists
    /// as substitutes.
    /// </summary>
    [Permission(PermissionScope.Global, PermissionCategory.Global, PermissionActor.Administrator, "plus")]
    Add_Administrators,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Administrator, "pencil-alt")]
    Edit_Administrators,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Administrator, "trash")]
    Delete_Administrators,
    /// <summary>
    /// Value 181. View_SecurityGroups has no Add, Edit or Delete counterpart; its only substitute
    /// is View_Forward_Lists, which View_Administrators and View_Users also name.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.SecurityGroup, "eye")]
    [PermissionSubstitutes(Permissions.View_Forward_Lists)]
    View_SecurityGroups,

    /// <summary>
    /// Value 182. Lists View_Users, user list reporting, the request, approve and edit visit
    /// members and Add_Apartments as substitutes.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.CustomField, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Users,
        Permissions.Edit_ActionPlans,
        Permissions.Reporting_UserList,
        Permissions.Request_Visits,
        Permissions.Approve_Visits,
        Permissions.Edit_Visits,
        Permissions.Add_Apartments)]
    View_CustomFields,
    /// <summary>
    /// Value 183, with Global scope; the CustomField entries run from 182 to 185.
    /// </summary>
    [Permission(PermissionScope.Global, PermissionCategory.Global, PermissionActor.CustomField, "plus")]
    Add_CustomFields,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.CustomField, "pencil-alt")]
    Edit_CustomFields,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.CustomField, "trash")]
    Delete_CustomFields,

    /// <summary>
    /// Value 186. From here to Update_Security (195), each member passes an icon string as the
    /// third argument with no actor, under Global scope and category.
    /// </summary>
    [Permission(PermissionScope.Global, PermissionCategory.Global, "exclamation-triangle")]
    Manage_CrisisLevels,

    [Permission(PermissionScope.Global, PermissionCategory.Global, "users")]
    Manage_LDAP,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "users")]
    Manage_EntraID,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "cogs")]
    Manage_Customer,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "at")]
    Manage_Email_Settings,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "key")]
    Manage_Licensing,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "database")]
    Manage_Database,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "upload")]
    Manage_DataMigrator,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "fingerprint")]
    Manage_STidCredentials,
    /// <summary>
    /// Value 195, the last of the actor-less Global members before the AlarmServer entries at 196
    /// to 199.
    /// </summary>
    [Permission(PermissionScope.Global, PermissionCategory.Global, "user-lock")]
    Update_Security,

    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.AlarmServer, "eye")]
    View_AlarmServers,
    /// <summary>
    /// Value 197. The AlarmServer entries sit in the Global category but, unlike the members just
    /// above, name the AlarmServer actor.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.AlarmServer, "plus")]
    Add_AlarmServers,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.AlarmServer, "pencil-alt")]
    Edit_AlarmServers,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.AlarmServer, "trash")]
    Delete_AlarmServers,

    /// <summary>
    /// Value 200, the only member carrying this VendorFeature flag; scope and category are both
    /// Global.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.OpenAI)]
    [Permission(PermissionScope.Global, PermissionCategory.Global, "cogs")]
    Allow_AIAssistant,

    /// <summary>
    /// Value 201. All notification members (201 to 214) use Partition scope with an icon and no
    /// actor. View_Notification_Settings is a substitute of the partition, user, door and panel
    /// View_ entries.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "list-ol")]
    View_Notification_Settings,
    /// <summary>
    /// Value 202. Admin and global variants alternate with the user and sitemap icons: rules at 202
    /// and 203, styles at 205 and 206 and live camera rules at 207 and 208, with database rules at
    /// 204.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
    Manage_Admin_Notification_Rules,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "sitemap")]
    Manage_Global_Notification_Rules,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "database")]
    Manage_Database_Notification_Rules,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
    Manage_Admin_Notification_Styles,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "sitemap")]
    Manage_Global_Notification_Styles,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
    Manage_Admin_Live_Camera_Rules,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "sitemap")]
    Manage_Global_Live_Camera_Rules,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
    Manage_Alert_Rules,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "layer-group")]
    Manage_Rule_Groups,
    /// <summary>
    /// Value 211. Acknowledge_Alert is a substitute of View_Partitions; the mass and supervisor
    /// acknowledgement members at 212 and 213 are separate values with the same bell icon.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "bell")]
    Acknowledge_Alert,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "bell")]
    Mass_Acknowledge_Alerts,
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "bell")]
    Acknowledge_Supervisor_Alert,

    /// <summary>
    /// Value 214, the last notification member.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "mobile-alt")]
    Push_Notifications,

    /// <summary>
    /// Value 215. The action trigger entries pair a Permission attribute with the
    /// ActionControlEngine flag, and View_ActionTriggers lists Edit_ActionPlans as its substitute.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionTrigger, "eye")]
    [PermissionSubstitutes(
        Permissions.Edit_ActionPlans)]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    View_ActionTriggers,
    /// <summary>
    /// Value 216. Add_ActionTriggers appears in the substitute lists of View_Doors, View_Elevators,
    /// View_Panels and View_ActionPlans.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.ActionTrigger, "plus")]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Add_ActionTriggers,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionTrigger, "pencil-alt")]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Edit_ActionTriggers,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionTrigger, "trash")]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Delete_ActionTriggers,

    /// <summary>
    /// Value 219. Lists Add_ActionTriggers and Reporting_ActionPlans as substitutes, tying the plan
    /// view to the trigger and reporting members.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "eye")]
    [PermissionSubstitutes(
        Permissions.Add_ActionTriggers,
        Permissions.Reporting_ActionPlans
    )]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    View_ActionPlans,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "plus")]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Add_ActionPlans,
    /// <summary>
    /// Value 221. Edit_ActionPlans is among the most widely named substitutes, appearing under
    /// access privilege groups, partitions, sites, users, doors, elevators, panels, the door, floor
    /// and user time zones, camera systems, administrators, custom fields and action triggers.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "pencil-alt")]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Edit_ActionPlans,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "trash")]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Delete_ActionPlans,
    /// <summary>
    /// Value 223. Execute_High_Security_ActionPlans follows at 224 with the same magic icon and
    /// ActionPlan actor.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "magic")]
    Execute_ActionPlans,
    [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "magic")]
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    Execute_High_Security_ActionPlans,

    /// <summary>
    /// Value 225. View_AlarmPanels names View_Status and View_Health_Status as substitutes and is
    /// itself named by View_Sites and View_AlarmPartitions.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "eye")]
    [PermissionSubstitutesAttribute(
        Permissions.View_Status,
        Permissions.View_Health_Status)]
    View_AlarmPanels,
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.AlarmPanel, "plus")]
    Add_AlarmPanels,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "pencil-alt")]
    Edit_AlarmPanels,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "trash")]
    Delete_AlarmPanels,

    /// <summary>
    /// Value 229. Alarm partitions have View and Edit entries but no Add or Delete;
    /// View_AlarmPartitions lists Arm_Disarm_Partition and View_AlarmPanels as substitutes.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "eye")]
    [PermissionSubstitutes(
        Permissions.Arm_Disarm_Partition,
        Permissions.View_AlarmPanels)]
    View_AlarmPartitions,
    /// <summary>
    /// Value 230. Edit_AlarmPartitions names Edit_AlarmPanels (227) as its substitute, matching how
    /// the view entry names View_AlarmPanels.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "pencil-alt")]
    [PermissionSubstitutes(
        Permissions.Edit_AlarmPanels)]
    Edit_AlarmPartitions,
    /// <summary>
    /// Value 231. From here to Perform_VirtualKeypad_Action (235), every member carries the RENBELIX
    /// flag; the first three target AlarmPartition and the last two AlarmPanel.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "lock")]
    [VendorFeature(VendorFeatureFlags.RENBELIX)]
    Arm_Disarm_Partition,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "bolt")]
    [VendorFeature(VendorFeatureFlags.RENBELIX)]
    Perform_AlarmPartition_Actions,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "redo-alt")]
    [VendorFeature(VendorFeatureFlags.RENBELIX)]
    Bypass_Zone,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "bolt")]
    [VendorFeature(VendorFeatureFlags.RENBELIX)]
    Perform_AccessCode_Action,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "bolt")]
    [VendorFeature(VendorFeatureFlags.RENBELIX)]
    Perform_VirtualKeypad_Action,

    /// <summary>
    /// Value 236. View_Visits lists the request, approve and edit members as substitutes but not
    /// Remove_Visits, and View_Rooms at 241 lists the same three.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.Visit, "eye")]
    [PermissionSubstitutes(
        Permissions.Request_Visits,
        Permissions.Approve_Visits,
        Permissions.Edit_Visits)]
    View_Visits,
    /// <summary>
    /// Value 237. Request_Visits uses Partition scope while Approve, Edit and Remove use Actor
    /// scope. It is a substitute of View_Access_Privilege_Groups, View_Partitions, View_Users,
    /// View_CustomFields, View_Visits and View_Rooms.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.Visit, "plus")]
    Request_Visits,
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.Visit, "check")]
    Approve_Visits,
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.Visit, "pencil-alt")]
    Edit_Visits,
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.Visit, "trash")]
    Remove_Visits,

    /// <summary>
    /// Value 241. Rooms have only View and Manage entries, and Manage_Rooms (242) is a substitute
    /// of View_Partitions.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.Room, "eye")]
    [PermissionSubstitutes(
        Permissions.Request_Visits,
        Permissions.Approve_Visits,
        Permissions.Edit_Visits)]
    View_Rooms,
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.Room, "pencil-alt")]
    Manage_Rooms,

    /// <summary>
    /// Value 243. Dashboards come in global and admin variants with separate Add, Edit and Delete
    /// members, at 244 to 246 and 247 to 249, and both Add_ members use Global scope.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Dashboard, "eye")]
    View_Dashboards,
    [Permission(PermissionScope.Global, PermissionCategory.Global, PermissionActor.Dashboard, "plus")]
    Add_Global_Dashboards,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Dashboard, "pencil-alt")]
    Edit_Global_Dashboards,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Dashboard, "trash")]
    Delete_Global_Dashboards,

    /// <summary>
    /// Value 247. Its attributes are the same as those of Add_Global_Dashboards, so only the member
    /// name and number tell the two apart.
    /// </summary>
    [Permission(PermissionScope.Global, PermissionCategory.Global, PermissionActor.Dashboard, "plus")]
    Add_Admin_Dashboards,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Dashboard, "pencil-alt")]
    Edit_Admin_Dashboards,
    [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Dashboard, "trash")]
    Delete_Admin_Dashboards,

    /// <summary>
    /// Value 250. View_Health_Status uses Partition scope and the Partition actor, and the door,
    /// elevator, panel and alarm panel View_ entries list it as a substitute.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.Partition, "chart-bar")]
    View_Health_Status,
    /// <summary>
    /// Value 251. The health settings members and Reporting_Health_Issues (253) are Global members
    /// with an icon and no actor.
    /// </summary>
    [Permission(PermissionScope.Global, PermissionCategory.Global, "chart-bar")]
    View_Health_Settings,
    [Permission(PermissionScope.Global, PermissionCategory.Global, "cogs")]
    Edit_Health_Settings,

    [Permission(PermissionScope.Global, PermissionCategory.Global, "fingerprint")]
    Reporting_Health_Issues,

    /// <summary>
    /// Value 254. The biometric integration entries (254 to 257) use the BiometricIntegrator actor
    /// in the Devices category.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.BiometricIntegrator, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Status)]
    View_Biometric_Integration,
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.BiometricIntegrator, "plus")]
    Add_Biometric_Integration,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.BiometricIntegrator, "pencil-alt")]
    Edit_Biometric_Integration,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.BiometricIntegrator, "trash")]
    Delete_Biometric_Integration,

    /// <summary>
    /// Value 258. The recording schedule entries (258 to 261) carry the RecordingServer flag and
    /// the Scheduling category.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.RecordingSchedule, "eye")]
    [VendorFeature(VendorFeatureFlags.RecordingServer)]
    View_Recording_Schedules,
    [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.RecordingSchedule, "plus")]
    [VendorFeature(VendorFeatureFlags.RecordingServer)]
    Add_Recording_Schedules,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.RecordingSchedule, "pencil-alt")]
    [VendorFeature(VendorFeatureFlags.RecordingServer)]
    Edit_Recording_Schedules,
    [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.RecordingSchedule, "trash")]
    [VendorFeature(VendorFeatureFlags.RecordingServer)]
    Delete_Recording_Schedules,

    // intercoms
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Intercom, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Apartments,
        Permissions.View_Status,
        Permissions.Add_Apartments)]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    View_Intercoms,
    /// <summary>
    /// Value 263. The View_Intercoms entry above (262) and every intercom, apartment and forward
    /// list member through 276 carry the Intercom flag. Add_Intercoms is named by the site, door,
    /// elevator and camera-system View_ entries.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Intercom, "plus")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Add_Intercoms,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Intercom, "pencil-alt")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Edit_Intercoms,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Intercom, "trash")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Delete_Intercoms,
    /// <summary>
    /// Value 266. It covers the call log with the phone icon and is a separate value from
    /// View_Intercoms.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Intercom, "phone")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    View_Intercom_CallLog,

    // apartment
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Apartment, "eye")]
    [PermissionSubstitutes(
        Permissions.View_Users)]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    View_Apartments,
    /// <summary>
    /// Value 268. View_Apartments (267) names View_Users as its substitute, and View_Users names
    /// View_Apartments and Add_Apartments, so these members refer to each other.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Apartment, "plus")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Add_Apartments,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Apartment, "pencil-alt")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Edit_Apartments,
    /// <summary>
    /// Value 270. Manage_User_Apartments follows at 271 under the User actor rather than Apartment.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Apartment, "trash")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Delete_Apartments,

    // User Apartments
    [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "trash")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Manage_User_Apartments,

    // Forward lists
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.ForwardList, "eye")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    View_Forward_Lists,
    /// <summary>
    /// Value 273. View_Forward_Lists (272) is named as a substitute by View_Users,
    /// View_Administrators and View_SecurityGroups.
    /// </summary>
    [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.ForwardList, "plus")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Add_Forward_Lists,
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.ForwardList, "pencil-alt")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Edit_Forward_Lists,
    /// <summary>
    /// Value 275. Manage_SIP_Config below is at 276 and None after it at 277. A new member goes
    /// at the end; placing it anywhere earlier would shift the stored value of every member after
    /// it.
    /// </summary>
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.ForwardList, "trash")]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Delete_Forward_Lists,

    // SIP
    [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "phone")]
    [PermissionSubstitutes(Permissions.Add_Intercoms, Permissions.View_Intercoms)]
    [VendorFeature(VendorFeatureFlags.Intercom)]
    Manage_SIP_Config,

    /// <summary>
    /// No permission: what a policy name that does not parse reads as. It has no Permission
    /// attribute, so the permission metadata leaves it out.
    /// </summary>
    None
}
