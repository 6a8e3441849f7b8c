using ProtectorNet.CommonActors;

namespace ProtectorNet.Db
{
    public enum Permissions
    {
        //In general, Add permissions imply View permissions with a few exceptions at the Partition level and Global level where there is no table or window to view. Edit implies View also with no exceptions.
        #region User permissions

        /// <summary>
        /// import partitions, add partition, and assign persons, cardholders and ID holders to a partition, in particular when using export (including in the User Directory) and import
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "eye")]
        [PermissionSubstitutes(
            Permissions.Reporting_UserActivity, //Some of this data is available on the User ActivityView (for Display State)
            Permissions.Add_Users, //Specifically mentioned as updating users to a privilege group in the help
            Permissions.View_Users,
            Permissions.Reporting_UserList, //Some of this data is available on the User ListView when added
            Permissions.Edit_ActionPlans, //Since that means you can Edit Users too (equivalent to Add_Users, see it has as Substitution too)
            Permissions.Reporting_Configuration, //access assignment report, representation in the database config report, and the nornal partition filters
            Permissions.Reporting_UserList
        )]
        View_Access_Privilege_Groups,

        /// <summary>
        /// Must additionally have View_Access_Privilege_Groups to see the Access Privilege Groups page.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "plus")]
        [PermissionPrerequisites(Permissions.View_Access_Privilege_Groups)]
        Add_Access_Privilege_Groups,

        /// <summary>
        /// Must additionally have View_Access_Privilege_Groups to see the Access Privilege Groups page.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "pencil-alt")]
        [PermissionPrerequisites(Permissions.View_Access_Privilege_Groups)]
        Edit_Access_Privilege_Groups,

        /// <summary>
        /// Must additionally have View_Access_Privilege_Groups to see the Access Privilege Groups page.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "trash")]
        [PermissionPrerequisites(Permissions.View_Access_Privilege_Groups)]
        Delete_Access_Privilege_Groups,

        /// <summary>
        /// Assign users to a privilege group.<br />
        /// Used for: viewing privilege group membership, and editing privilege group membership. Both are in a tab on the edit page.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.AccessPrivilegeGroup, "users")]
        Manage_Access_Privilege_Group_Membership,


        /// <summary>
        /// This permission provides the user the ability to view available partitions, sites, elevators and doors to assign to a Privilege Group<br />
        /// Changes the list of partitions available in the access privilege group editing dialog
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Partition, "eye")]
        [PermissionSubstitutes(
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
            Permissions.Reporting_AdministrativeLog
            )]
        View_Partitions,

        /// <summary>
        /// Add a new Partition.
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.System, PermissionActor.Partition, "plus")]
        Add_Partitions,

        /// <summary>
        /// Edit a partition.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Partition, "pencil-alt")]
        Edit_Partitions,

        /// <summary>
        /// Delete a Partition.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Partition, "trash")]
        Delete_Partitions,

        /// <summary>
        /// Able to see the Sites tab when modifying partitions and to display site information in the Partitions list view.  Equivalent to the User's partition set containing their own (or a parent, or children). 
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "eye")]
        [PermissionSubstitutes(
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
            Permissions.View_Map_Viewer,
            Permissions.Edit_ActionPlans,
            Permissions.View_AlarmPanels,
            Permissions.View_AlarmPartitions,
            Permissions.Override_Door,
            Permissions.View_Status,
            Permissions.View_Partitions
            )]
        View_Sites,

        /// <summary>
        /// Must additionally have View_Sites to see the Sites tab.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.Site, "plus")]
        [PermissionPrerequisites(Permissions.View_Sites)]
        Add_Sites,

        /// <summary>
        /// Must additionally have View_Sites to see the Sites tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "pencil-alt")]
        [PermissionPrerequisites(Permissions.View_Sites)]
        Edit_Sites,

        /// <summary>
        /// Must additionally have View_Sites to see the Sites tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "trash")]
        [PermissionPrerequisites(Permissions.View_Sites)]
        Delete_Sites,

        /// <summary>
        /// This permission provides a user with access to view and manage a Site's anti-passback schedule. <br />
        /// Has been replaced with Manage_Users_AntiPassback.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Site, "user-times")]
        [PermissionPrerequisites(Permissions.View_Sites)]
        Manage_Site_AntiPassback,



        /// <summary>
        /// The <see cref="Permissions.View_EngageSites"/> controls the user's ability to view, edit and delete EngageSites and individually their ability to view doors on each site.<br />
        /// Does not control direct connect sites but also has been changed to control /partitions as equality with View_Partitions was removed.<br />
        /// There is no overriding permission within this permission set to add Engage Sites but is allowed with Add_Partitions.<br />
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.EngageSite, "eye")]
        View_EngageSites,

        /// <summary>
        /// The view_EngageSites is required for this.<br />
        /// Permission to add an EngageSite.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.EngageSite, "plus")]
        Add_EngageSites,

        /// <summary>
        /// The view_EngageSites is required for this.<br />
        /// Permission to Edit an EngageSite.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.EngageSite, "pencil-alt")]
        Edit_EngageSites,

        /// <summary>
        /// The view_EngageSites is required for this.<br />
        /// Permission to delete an EngageSite.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.EngageSite, "trash")]
        Delete_EngageSites,



        /// <summary>
        /// This controls whether or not information dealing with users is visible and accessible.<br />
        /// Changes the ability to view the User Directory, view and modify User's When Late Retriggers, change APB Thresholds for User Events, show User Information on the Status home page, and provide viewing, but not editing, of Access Privilege Groups and their users'.<br />
        /// This does not provide viewing of APBT on the status page as it controls on/off but not for turning it off.  Perhaps it should but currently there is not otherwise shippable need. <br />
        /// Has the following substitutes Reporting_UserActivity and Reporting_UserList
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "eye")]
        [PermissionSubstitutes(
            Permissions.Reporting_UserActivity,
            Permissions.Reporting_UserList,
            Permissions.Manage_Access_Privilege_Group_Membership,
            Permissions.Edit_ActionPlans //Since that means you can Edit Users too (equivalent to Add_Users, see it has as Substitution too)
            )]
        View_Users,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.User, "plus")]
        [PermissionPrerequisites(Permissions.View_Users)]
        Add_Users,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "pencil-alt")]
        [PermissionPrerequisites(Permissions.View_Users)]
        Edit_Users,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "trash")]
        [PermissionPrerequisites(Permissions.View_Users)]
        Delete_Users,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "tags")]
        [PermissionPrerequisites(Permissions.View_Users)]
        Manage_Users_Custom_Fields,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "camera")]
        [PermissionPrerequisites(Permissions.View_Users)]
        Manage_Users_Images,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "id-card")]
        [PermissionPrerequisites(Permissions.View_Users)]
        Manage_Users_Credentials,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "bolt")]
        [PermissionPrerequisites(Permissions.View_Users)]
        Manage_Users_Actions,

        /// <summary>
        /// Must additionally have View_Users to see the User Directory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "hashtag")]
        [PermissionPrerequisites(Permissions.View_Users)]
        View_Users_PINs,

        /// <summary>
        /// This permission prerequisite permission View_Users was missing.  This adds this prerequisite.  No unallowed users will gain permissions as they won't know of the page at all and so not access it.  Since all other User Tab permissions require View_Users, this does not conflict.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.User, "user-times")]
        [PermissionPrerequisites(Permissions.View_Users)]
        [PermissionSubstitutes(Permissions.Reporting_APB)]
        Manage_Users_AntiPassback,


        /// <summary>
        /// This permission provides a user with the view permission for doors<br />
        /// Removes all door tabs and most widgets related to doors.<br />
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "eye")]
        [PermissionSubstitutes(
            Permissions.Override_Door,
            Permissions.Override_Door_CrisisLevel,
            Permissions.Override_Door_Lockdown,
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
            Permissions.View_Health_Status
            )]
        View_Doors,

        /// <summary>
        /// this permissions provides the ability to add a new door<br />
        /// Must additionally have View_Doors to see the Doors tab.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Door, "plus")]
        Add_Doors,

        /// <summary>
        /// this permissions provides the ability to edit a door<br />
        /// Must additionally have View_Doors to see the Doors tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "pencil-alt")]
        Edit_Doors,

        /// <summary>
        /// this permissions provides the ability to delete a door<br />
        /// Must additionally have View_Doors to see the Doors tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "trash")]
        Delete_Doors,

        /// <summary>
        /// access or change the readers on the door<br />
        /// Must additionally have View_Doors to see the Doors tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "id-card")]
        Manage_Door_Readers,

        /// <summary>
        /// access or change the anti-passback settings on the door<br />
        /// Must additionally have View_Doors to see the Doors tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "user-times")]
        Manage_Door_AntiPassback,

        /// <summary>
        /// access or change the camera tab on the door<br />
        /// Must additionally have View_Doors to see the Doors tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Door, "video")]
        Manage_Door_Cameras,



        /// <summary>
        /// This controls whether the user is permissioned to view card templates.<br />
        /// Changes whether the user is able to view the card templates list in the enrollments tab, the list in the new cards tab, the new card dialog, and the filter list on admin messages.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.CardTemplate, "eye")]
        View_CardTemplates,

        /// <summary>
        /// Changes the ability to edit the name, description, size or add images to card templates<br />
        /// Must additionally have View_CardTemplates to see the Card Templates page.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.CardTemplate, "pencil-alt")]
        Edit_CardTemplates,

        /// <summary>
        /// Changes the ability to delete card templates<br />
        /// Must additionally have View_CardTemplates to see the Card Templates page.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.User, PermissionActor.CardTemplate, "trash")]
        Delete_CardTemplates,

        /// <summary>
        /// This controls the permissions to add new CardTemplates.<br />
        /// Changes the ability to create new card templates.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.CardTemplate, "plus")]
        Add_CardTemplates,

        /// <summary>
        /// This controls the permissions to add new CardTemplates.<br />
        /// Changes the ability to view card template images
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.CardTemplateImage, "eye")]
        View_TemplateImages,

        /// <summary>
        /// Changes the ability to delete card template images.<br />
        /// Must additionally have Edit_CardTemplates or Delete_CardTemplates to see the Card Template front and back images.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.User, PermissionActor.CardTemplateImage, "trash")]
        Delete_TemplateImages,



        /// <summary>
        /// this permissions provides the ability to see the list of Elevators<br />
        /// Must additionally have View_Status to access Elevator events on the Status screen.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "eye")]
        [PermissionSubstitutes(Permissions.Reporting_ElevatorActivity,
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
            Permissions.View_Health_Status
            )]
        View_Elevators,

        /// <summary>
        /// this permissions provides the ability to add new Elevators<br />
        /// Must additionally have View_Elevators to view the Elevators tab.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Elevator, "plus")]
        Add_Elevators,

        /// <summary>
        /// this permissions provides the ability to edit the Elevators<br />
        /// Must additionally have View_Elevators to view the Elevators tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "pencil-alt")]
        Edit_Elevators,

        /// <summary>
        /// this permissions provides the ability to delete Elevators<br />
        /// Must additionally have View_Elevators to view the Elevators tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "trash")]
        Delete_Elevators,

        /// <summary>
        /// this permissions provides the ability to set up Elevator Floors on the Elevators Tab<br />
        /// Must additionally have View_Elevators and Edit_Elevators to view the Elevator Floor selection
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "sitemap")]
        Manage_Elevator_Floors,

        /// <summary>
        /// this permissions provides the ability to configure an Elevator's readers on the Elevators Tab<br />
        /// Must additionally have View_Elevators and Edit_Elevators to view the Elevator Reader selection
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "id-card")]
        Manage_Elevator_Reader,

        /// <summary>
        /// this permissions provides the ability to configure an Elevator's cameras on the Elevators Tab<br />
        /// Must additionally have View_Elevators and Edit_Elevators to view the Elevator Camera selection
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Elevator, "video")]
        [PermissionSubstitutes(
            Permissions.View_Cameras
            )]
        Manage_Elevator_Cameras,



        /// <summary>
        /// this permissions provides the ability to see the list of Panels in the hardware inventory<br />
        /// Must additionally have View_Status to have access to Panel events on the Status screen.
        /// </summary>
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
            Permissions.Add_ActionTriggers,
            Permissions.Edit_ActionTriggers,
            Permissions.Add_Access_Privilege_Groups,
            Permissions.View_Access_Privilege_Groups,
            Permissions.View_Health_Status
            )]
        View_Panels,

        /// <summary>
        /// this permissions provides the ability to add panels to the system<br />
        /// Must additionally have View_Panels to see the Panels tab, and able to access the hardware inventory.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.Panel, "plus")]
        Add_Panels,

        /// <summary>
        /// this permissions provides the ability to edit panels on the system<br />
        /// Must additionally have View_Panels to see the Panels tab, and able to access the hardware inventory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "pencil-alt")]
        Edit_Panels,

        /// <summary>
        /// this permissions provides the ability to remove panels from the Hardware Inventory<br />
        /// Must additionally have View_Panels to see the Panels tab, and able to access the hardware inventory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "trash")]
        Delete_Panels,

        /// <summary>
        /// access or change any I/O sending to or settings on the panel<br />
        /// must additionally have View_Access_Panels 
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "cogs")]
        Manage_Panel_IO,

        /// <summary>
        /// access or change panel passwords<br />
        /// must additionally have View_Access_Panels 
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "key")]
        Manage_Panel_Password,

        /// <summary>
        /// access to panel IO Actions. Note that Update Status is referenced as well.<br />
        /// must additionally have View_Access_Panels 
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "bolt")]
        Perform_Panel_Commands,

        /// <summary>
        /// this permissions provides the ability to update the firmware<br />
        /// must additionally have View_Access_Panels<br />
        /// Allow the Access control panels to send updates from here too.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Panel, "cogs")]
        Update_Panel_Firmware,


        /// <summary>
        /// Permission to view the Door Time zones<br />
        /// parent doors are also available in the dialog.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Doors,
            Permissions.View_Doors,
            Permissions.Edit_Doors,
            Permissions.Edit_ActionPlans,
            Permissions.Reporting_Configuration
            )]
        View_Door_TimeZones,

        /// <summary>
        /// Must additionally have View_Door_TimeZones to have access to the Doors TimeZones tab and add new ones
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "plus")]
        Add_Door_TimeZones,

        /// <summary>
        /// Must additionally have View_Door_TimeZones to have access to the Doors TimeZones tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "pencil-alt")]
        Edit_Door_TimeZones,

        /// <summary>
        /// Must additionally have View_Door_TimeZones to have access to the Doors TimeZones tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorTimeZone, "trash")]
        Delete_Door_TimeZones,


        /// <summary>
        /// Permission to view Floor Time zones<br />
        /// parent Elevators also shown in the dialog
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.View_Elevators,
            Permissions.Edit_Elevators,
            Permissions.Edit_ActionPlans,
            Permissions.Reporting_Configuration
            )]
        View_Floor_TimeZones,

        /// <summary>
        /// Must additionally have View_Floor_TimeZones to have access to the Floor Time Zone tab and add new ones
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "plus")]
        Add_Floor_TimeZones,

        /// <summary>
        /// Must additionally have View_Floor_TimeZones to have access to the Floor Time Zone tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "pencil-alt")]
        Edit_Floor_TimeZones,

        /// <summary>
        /// Must additionally have View_Floor_TimeZones to have access to the Floor Time Zone tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorTimeZone, "trash")]
        Delete_Floor_TimeZones,


        /// <summary>
        /// Permission to view door one-time run schedules.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "eye")]
        View_Door_OneTimeRuns,

        /// <summary>
        /// Must additionally have View_Door_OneTimeRuns to have access to the Doors one time run tab and add new ones
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "plus")]
        Add_Door_OneTimeRuns,

        /// <summary>
        /// Must additionally have View_Door_OneTimeRuns to have access to the Doors one time run tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "pencil-alt")]
        Edit_Door_OneTimeRuns,

        /// <summary>
        /// Must additionally have View_Door_OneTimeRuns to have access to the Doors one time run tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.DoorOneTimeRun, "trash")]
        Delete_Door_OneTimeRuns,


        /// <summary>
        /// Permission to view user one-time run schedules.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "eye")]
        View_Floor_OneTimeRuns,

        /// <summary>
        /// Must additionally have View_Floor_OneTimeRuns to have access to the Floor Time zones tab and add new ones
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "plus")]
        Add_Floor_OneTimeRuns,

        /// <summary>
        /// Must additionally have View_Floor_OneTimeRuns to have access to the Floor Time Zone tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "pencil-alt")]
        Edit_Floor_OneTimeRuns,

        /// <summary>
        /// Must additionally have View_Floor_OneTimeRuns to have access to the Floor Time Zone tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.FloorOneTimeRun, "trash")]
        Delete_Floor_OneTimeRuns,


        /// <summary>
        /// Permission to view User Time zones<br /> 
        /// Note that policy can affect this too.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Access_Privilege_Groups,
            Permissions.View_Access_Privilege_Groups,
            Permissions.Edit_Access_Privilege_Groups,
            Permissions.Edit_ActionPlans,
            Permissions.Reporting_Configuration
            )]
        View_User_TimeZones,

        /// <summary>
        /// Must additionally have View_User_TimeZones to have access to the User Time zones tab and add new ones
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "plus")]
        Add_User_TimeZones,

        /// <summary>
        /// Must additionally have View_User_TimeZones to have access to the User Time zones tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "pencil-alt")]
        Edit_User_TimeZones,

        /// <summary>
        /// Must additionally have View_User_TimeZones to have access to the User Time zones tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.UserTimeZone, "trash")]
        Delete_User_TimeZones,


        /// <summary>
        /// Permission to view Input Time zones<br />
        /// panels are also available in the dialog.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.View_Panels,
            Permissions.Manage_Panel_IO
            )]
        View_Input_TimeZones,

        /// <summary>
        /// Must additionally have View_Input_TimeZones to have have access to the Input Time Zone tab and add new ones
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "plus")]
        Add_Input_TimeZones,

        /// <summary>
        /// Must additionally have View_Input_TimeZones to have access to the Input Time Zone tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "pencil-alt")]
        Edit_Input_TimeZones,

        /// <summary>
        /// Must additionally have View_Input_TimeZones to have access to the Input Time Zone tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.InputTimeZone, "trash")]
        Delete_Input_TimeZones,

        /// <summary>
        /// Permission to view Output Time zones<br />
        /// panels are also available in the dialog.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.View_Panels,
            Permissions.Manage_Panel_IO
            )]
        View_Output_TimeZones,

        /// <summary>
        /// Must additionally have View_Output_TimeZones to have access to the Output Time Zones tab and add new ones
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "plus")]
        Add_Output_TimeZones,

        /// <summary>
        /// Must additionally have View_Output_TimeZones to have access to the Output Time Zones tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "pencil-alt")]
        Edit_Output_TimeZones,

        /// <summary>
        /// Must additionally have View_Output_TimeZones to have access to the Output Time Zones tab
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Scheduling, PermissionActor.OutputTimeZone, "trash")]
        Delete_Output_TimeZones,



        /// <summary>
        /// This controls the Holiday's permission for whether they will appear.  Notably, the filter lists on creating Door, Elevator, User, Input and Output TimeZone Sets.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.Holiday, "eye")]
        View_Holidays,

        /// <summary>
        /// This provides the ability to export from the Holiday List and run the holiday manager<br />
        /// must additionally have View_Holidays.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.Holiday, "plus")]
        Add_Holidays,

        /// <summary>
        /// This provides the ability to edit a holiday and its effective days.<br />
        /// must additionally have View_Holidays.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.Holiday, "pencil-alt")]
        Edit_Holidays,

        /// <summary>
        /// This provides the ability to delete an active holiday from the system.<br />
        /// must additionally have View_Holidays.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.Holiday, "trash")]
        Delete_Holidays,


        /// <summary>
        /// Display the Door Holiday Groups as part of a Door's pane<br />
        /// It needs the Door Dialog to also view it.  This controls if we can access it within the door dialog.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Doors,
            Permissions.View_Doors,
            Permissions.Edit_Doors,
            Permissions.View_Holidays,
            Permissions.Add_Holidays,
            Permissions.Edit_Holidays
            )]
        View_Door_Holiday_Groups,

        /// <summary>
        /// assign door holiday groups in door dialog and in door edits.<br />
        /// Must additionally have View_Door_Holiday_Groups to view ability to assign holiday groups.  The dialog is within the door dialog.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "plus")]
        Add_Door_Holiday_Groups,

        /// <summary>
        /// edit door holiday groups in door dialog.<br />
        /// Must additionally have View_Door_Holiday_Groups to view ability to assign holiday groups.  The dialog is within the door dialog.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "pencil-alt")]
        Edit_Door_Holiday_Groups,

        /// <summary>
        /// removing door holiday groups in door dialog.<br />
        /// Must additionally have View_Door_Holiday_Groups to view ability to assign holiday groups.  The dialog is within the door dialog.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayGroup, "trash")]
        Delete_Door_Holiday_Groups,

        /// <summary>
        /// view Door Holiday group's settings, when adding holidays to door holiday groups and for removing door holidays<br />
        /// No other permission is required.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Holidays,
            Permissions.View_Holidays,
            Permissions.Edit_Holidays,
            Permissions.Reporting_Configuration
            )]
        View_Door_Holiday_TimeZones,

        /// <summary>
        /// assign new door holidays to be included in the door holiday groups, and export<br />
        /// Must additionally have View_Door_Holiday_TimeZones to access to add new ones, View_Holidays to see the Holiday selection, and View_Door_Holiday_Groups.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "plus")]
        Add_Door_Holiday_TimeZones,

        /// <summary>
        /// change the holiday selection in this door holiday group<br />
        /// Must additionally have View_Door_Holiday_TimeZones to access the editing interface, View_Holidays to see the Holiday selection, and View_Door_Holiday_Groups.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "pencil-alt")]
        Edit_Door_Holiday_TimeZones,

        /// <summary>
        /// this permissions provides the ability to delete a holiday from the list of door holidays in door holiday group<br />
        /// Must additionally have View_Door_Holiday_TimeZones to see the assigned holidays, View_Holidays to see the Holiday selection, and View_Door_Holiday_Groups.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DoorHolidayTimeZone, "trash")]
        Delete_Door_Holiday_TimeZones,


        /// <summary>
        /// Display the Floor Holiday Groups as part of a Floor's pane<br />
        /// It needs the Floor Dialog to also view it.  This controls if we can access it within the floor dialog.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Holidays,
            Permissions.Edit_Holidays,
            Permissions.View_Holidays,
            Permissions.View_Elevators,
            Permissions.Edit_Elevators
            )]
        View_Floor_Holiday_Groups,

        /// <summary>
        /// adding groups into the floor's holiday group selection (via its dialog)<br />
        /// must additionally have View_Floor_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "plus")]
        Add_Floor_Holiday_Groups,

        /// <summary>
        /// editing groups within the floor's holiday group selection (via its dialog)<br />
        /// must additionally have View_Floor_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "pencil-alt")]
        Edit_Floor_Holiday_Groups,

        /// <summary>
        /// removing groups from the floor's holiday group selection (via its dialog)<br />
        /// must additionally have View_Floor_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayGroup, "trash")]
        Delete_Floor_Holiday_Groups,


        /// <summary>
        /// view a holiday timezone within a floor holiday group (via the dialog controlled by View_Floor_Holiday_Groups)<br />
        /// no other permission is required.  Floor Timezones are included in this and are available.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Holidays,
            Permissions.View_Holidays,
            Permissions.Edit_Holidays,
            Permissions.Reporting_Configuration
            )]
        View_Floor_Holiday_TimeZones,

        /// <summary>
        /// adding a holiday timezone into a floor holiday group (via the dialog controlled by View_Floor_Holiday_Groups)<br />
        /// must additionally have View_Floor_Holiday_TimeZones, View_Holidays, and View_Floor_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "plus")]
        Add_Floor_Holiday_TimeZones,

        /// <summary>
        /// editing a holiday timezones holidays (via the dialog controlled by View_Floor_Holiday_Groups)<br />
        /// must additionally have View_Floor_Holiday_TimeZones, View_Holidays, and View_Floor_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "pencil-alt")]
        Edit_Floor_Holiday_TimeZones,

        /// <summary>
        /// removing a holiday timezone from a floor holiday group (via the dialog controlled by View_Floor_Holiday_Groups)<br />
        /// must additionally have View_Floor_Holiday_TimeZones, View_Holidays, and View_Floor_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.FloorHolidayTimeZone, "trash")]
        Delete_Floor_Holiday_TimeZones,


        /// <summary>
        /// View a user's holiday groups and allows exporting. Available disregarding of any policy<br />
        /// Note that policy can affect this too.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Access_Privilege_Groups,
            Permissions.View_Access_Privilege_Groups,
            Permissions.Add_Holidays,
            Permissions.Edit_Holidays,
            Permissions.View_Holidays
            )]
        View_User_Holiday_Groups,

        /// <summary>
        /// add groups to selection in add user holiday group dialog<br />
        /// must additionally have View_User_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "plus")]
        Add_User_Holiday_Groups,

        /// <summary>
        /// edit groups in select in edit user holiday group dialog<br />
        /// must additionally have View_User_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "pencil-alt")]
        Edit_User_Holiday_Groups,

        /// <summary>
        /// remove groups from the selection in the edit user holiday group dialog<br />
        /// must additionally have View_User_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayGroup, "trash")]
        Delete_User_Holiday_Groups,


        /// <summary>
        /// View a user's holiday groups' settings and allows exporting. Available disregarding of any policy<br />
        /// Available disregarding policy for the User Holiday Group settings<br />
        /// Does not require any other permission<br />
        /// Note that policy can affect this too.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Holidays,
            Permissions.Edit_Holidays,
            Permissions.View_Holidays,
            Permissions.Reporting_Configuration
            )]
        View_User_Holiday_TimeZones,

        /// <summary>
        /// adding holiday time includes into a user holiday group (add user holiday group dialog)<br />
        /// must additionally have View_User_Holiday_TimeZones + View_Holidays + View_User_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "plus")]
        Add_User_Holiday_TimeZones,

        /// <summary>
        /// editing a user holiday group's time zones (All User Time Zones will be shown)<br />
        /// must additionally have View_User_Holiday_TimeZones + View_Holidays + View_User_Holiday_Groups
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "pencil-alt")]
        Edit_User_Holiday_TimeZones,

        /// <summary>
        /// removing a holiday time zone from a user's holiday group.  Available disregarding of any policy<br />
        /// must additionally have View_User_Holiday_TimeZones
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.UserHolidayTimeZone, "trash")]
        Delete_User_Holiday_TimeZones,


        /// <summary>
        /// The absence of this permission means that holiday groups and users will disappear from Holiday & User group exports and imports.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "eye")]
        [PermissionSubstitutes(
            Permissions.Add_Holidays,
            Permissions.View_Holidays,
            Permissions.View_Panels,
            Permissions.Manage_Panel_IO
            )]
        View_Device_Holiday_Groups,

        /// <summary>
        /// The absence of this permission means that "Add Holiday Group" and running the Holiday Updator will not be available in the relevant dialogs for panels
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "plus")]
        Add_Device_Holiday_Groups,

        /// <summary>
        /// The absence of this permission means that "Edit Holiday Group" will not be available in the relevant dialogs for panels
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "pencil-alt")]
        Edit_Device_Holiday_Groups,

        /// <summary>
        /// The absence of this permission means that "Delete Holiday Group" will not be available in the relevant dialogs for panels
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.DeviceHolidayGroup, "trash")]
        Delete_Device_Holiday_Groups,


        /// <summary>
        /// The absence of this permission means that Holiday Time Zones within input holiday groups will not be seen.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "eye")]
        [PermissionSubstitutes(Permissions.Add_Holidays, Permissions.View_Holidays)]
        View_Input_Holiday_TimeZones,

        /// <summary>
        /// The absence of this permission means that "Add Holiday Time Zone" and export will not work
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "plus")]
        Add_Input_Holiday_TimeZones,

        /// <summary>
        /// The absence of this permission means that "Edit Holiday Time Zone" will not be available.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "pencil-alt")]
        Edit_Input_Holiday_TimeZones,

        /// <summary>
        /// The absence of this permission means that "Remove Holiday Time Zone" will not be available.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.InputHolidayTimeZone, "trash")]
        Delete_Input_Holiday_TimeZones,


        /// <summary>
        /// The absence of this permission means that Holiday Time Zones within output holiday groups will disappear.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "eye")]
        [PermissionSubstitutes(Permissions.Add_Holidays, Permissions.View_Holidays)]
        View_Output_Holiday_TimeZones,

        /// <summary>
        /// The absence of this permission means that "Add Holiday Time Zone" and export will not work
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "plus")]
        Add_Output_Holiday_TimeZones,

        /// <summary>
        /// The absence of this permission means that "Edit Holiday Time Zone" will not be available.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "pencil-alt")]
        Edit_Output_Holiday_TimeZones,

        /// <summary>
        /// The absence of this permission means that "Remove Holiday Time Zone" will not be available.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Holidays, PermissionActor.OutputHolidayTimeZone, "trash")]
        Delete_Output_Holiday_TimeZones,

        #endregion

        #region Control Permissions

        /// <summary>
        /// When a door is not in Standard mode and an attempt to soft unlock occurs this permission is consulted.  If the user does not have it, the soft unlock will be refused.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Door)]
        Pulse_Door,

        /// <summary>
        /// This is the ability for a user to override any door state that they otherwise would have been permitted to match by possessing the Override_Door_CrisisLevel and/or Override_Door_Lockdown permissions.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Door)]
        Override_Door,

        /// <summary>
        /// This is the ability for a user to force set what a door's state is to or from Lockdown.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Door)]
        Override_Door_Lockdown,

        /// <summary>
        /// This is the ability for a user to force set what a door's state is to or from Crisis Level.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Door)]
        Override_Door_CrisisLevel,

        /// <summary>
        /// This is the ability for a user to force set what a floor's state is to or from Lockdown.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Floor)]
        Override_Floor,

        /// <summary>
        /// This is the ability for a user to force set what an input's state is.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Input)]
        Override_Input,

        /// <summary>
        /// This is the ability for a user to force set what an output's state is.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Output)]
        Override_Output,

        /// <summary>
        /// Panels have a special watchdog mechanism that can cause the local door to enter emergency mode (defaulting to lockdown).  This permission allows a user to disengage the fire alarm.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Panel)]
        Disengage_Emergency_Alarm,

        /// <summary>
        /// This is the ability for a user to view the panel lists and lookup panel status outside of the inventory section. This includes alarm partitions and acknowledging alarms from the sh
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Panel)]
        [PermissionSubstitutes(
            Permissions.Update_Panel
            )]
        View_Status,

        /// <summary>
        /// Note that this is a permission N-Feed has special dispensation to auto-update door's readers and elevator's readers and cameras.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Special, PermissionActor.Panel)]
        Update_Panel,


        #endregion

        #region Reporting Permissions

        /// <summary>
        /// Permits the User Tab - User List view report and export
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.User)]
        Reporting_UserList,

        /// <summary>
        /// This actually controls the Door Tab - Door Activity view report and export.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Door)]
        Reporting_DoorActivity,

        /// <summary>
        /// Permits User Tab's - User Activity Report and Export.<br />
        /// Partition Dependencies: Related to the partitionset's heirarchy?
        /// Actor Dependencies: The filtered set of events is filtered to those within the partition set as users themselves may have been elsewhere and must attribute them here.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.User)]
        Reporting_UserActivity,

        /// <summary>
        /// Optional permission for Elevator users to access Floor Activity view and exports<br />
        /// Also permits the User's Tab Activity when on a elevator-licensed naxys.<br />
        /// Actor Dependencies: The filtered set of events is filtered to those within the partition set as users themselves may have been elsewhere and must attribute them here.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.Elevators)]
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Floor)]
        Reporting_FloorActivity,

        /// <summary>
        /// This actually controls access to the Database Configuration Report and Export.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
        Reporting_Configuration,

        /// <summary>
        /// This actually controls the IO Report view and report.
        /// Note also that the permission is additionally checked against the panel IO Actions permission.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
        Reporting_IO,

        /// <summary>
        /// This actually controls the User Time Tracking View and Report.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.User)]
        Reporting_UserTimeTracking,

        /// <summary>
        /// This permission permits viewing of this data in the system<br />
        /// Optional permission for Action Plan users to access Reporting->Action Plan Activity view and exports<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.ActionPlan)]
        Reporting_ActionPlans,

        /// <summary>
        /// Provides the reporting - monitoring module report choice.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
        Reporting_MonitoringModule,

        /// <summary>
        /// Optional permission for Elevator users to access Elevator Activity view and exports<br />
        /// Also permits the Elevator's Tab's Activity widget when on a elevator-licensed naxys.<br />
        /// Availability Concerns: The Elevator licensing bit needs also to be set on the Naxys to show the Reporting tab item..
        /// </summary>
        [VendorFeature(VendorFeatureFlags.Elevators)]
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Elevator)]
        Reporting_ElevatorActivity,

        /// <summary>
        /// Optional permission for Anti-passback users to access Anti-passback view and Reports<br />
        /// This enables the Reporting tab entry and the table view and report.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.AntiPassback)]
        [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
        Reporting_APB,

        /// <summary>
        /// This permission permits access in the right places to the Alert History Report
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
        Reporting_AlertHistory,

        /// <summary>
        /// This permission permits access to User Receivers Monitor List in the right places
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Reporting)]
        Reporting_Notifications,

        /// <summary>
        /// This permission permits access in the right places to the Administrative Activity Report
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.Administrator)]
        Reporting_AdministrativeLog,

        /// <summary>
        /// Optional permission for RENBELIX users<br />
        /// Permits the Activity tab on the RENBELIX-Alarm tabs.<br />
        /// Availability Concerns: The RENBELIX Alarm Monitoring also needs Vendor bit set.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.RENBELIX)]
        [Permission(PermissionScope.Actor, PermissionCategory.Reporting, PermissionActor.AlarmPartition)]
        Reporting_RENBELIXAlarmActivity,

        #endregion

        #region Hardware Permissions

        /// <summary>
        /// this provides viewing capabilities of the camera systems in the user's partition set<br />
        /// Changes User Access the Camera Systems with their configuration tabs.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "eye")]
        [PermissionSubstitutes(
            Permissions.View_Cameras,
            Permissions.Edit_Maps,
            Permissions.Edit_ActionPlans,
            Permissions.View_Maps,
            Permissions.Manage_Door_Cameras,
            Permissions.Manage_Elevator_Cameras,
            Permissions.View_Status)]
        View_Camera_Systems,

        /// <summary>
        /// Adding new camera systems.<br />
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "plus")]
        Add_Camera_Systems,

        /// <summary>
        /// Edit camera systems (including test)<br />
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "pencil-alt")]
        Edit_Camera_Systems,

        /// <summary>
        /// Edit camera systems (including test, request to stop)<br />
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.CameraIntegrator, "trash")]
        Delete_Camera_Systems,

        /// <summary>
        /// this permissions provides the ability to see all cameras on the system.<br />
        /// Removes the camera tab and related widgets and the camera dialogs throughout.
        /// </summary>
        [PermissionSubstitutes(Permissions.View_Maps)]
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.Camera, "video")]
        View_Cameras,

        /// <summary>
        /// view maps<br />
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "eye")]
        View_Maps,

        /// <summary>
        /// add new maps<br />
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.Map, "plus")]
        Add_Maps,

        /// <summary>
        /// edit maps<br />
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "pencil-alt")]
        Edit_Maps,

        /// <summary>
        /// delete maps<br />
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "trash")]
        Delete_Maps,

        /// <summary>
        /// view the map viewer - without a map you don't have the right to map viewer.  That is a client controlled UI device.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Map, "map")]
        View_Map_Viewer,

        #endregion

        #region Global Permissions


        /// <summary>
        /// this permissions provides the ability to see the list of configure administrative functions<br />
        /// Hides the administrator tab if not permissible, the administrators page within the tab.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Administrator, "eye")]
        [PermissionSubstitutes(
            Permissions.Edit_ActionPlans,
            Permissions.Reporting_AdministrativeLog,
            Permissions.Reporting_AlertHistory
            )]
        View_Administrators,

        /// <summary> 
        /// this permissions provides the ability to add new administrators<br />
        /// Hides the only Administrators page when not permitted, the 'Add' button.
        /// </summary> 
        [Permission(PermissionScope.Global, PermissionCategory.Global, PermissionActor.Administrator, "plus")]
        Add_Administrators,

        /// <summary> 
        /// edit administrators<br />
        /// Hides the only Administrators page when not permitted, the 'Edit' button.
        /// </summary> 
        [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Administrator, "pencil-alt")]
        Edit_Administrators,

        /// <summary> 
        /// delete administrators<br />
        /// Hides the only Administrators page when not permitted, the 'delete' button.
        /// </summary> 
        [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.Administrator, "trash")]
        Delete_Administrators,

        /// <summary> 
        /// this permissions provides the ability to see all Security Groups - Which allow placement into and seeing for top level partitions.<br />
        /// Hides the only page available to permit Security Groups' add and assignment.
        /// </summary> 
        [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.SecurityGroup, "eye")]
        View_SecurityGroups,


        /// <summary>
        /// Must additionally have View_CustomFields to see the Custom Fields page.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.CustomField, "eye")]
        [PermissionSubstitutes(Permissions.View_Users, Permissions.Edit_ActionPlans, Permissions.Reporting_UserList)]
        View_CustomFields,

        /// <summary>
        /// this permissions provides the ability to create custom fields.
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, PermissionActor.CustomField, "plus")]
        Add_CustomFields,

        /// <summary>
        /// this permissions provides the ability to update custom fields<br />.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.CustomField, "pencil-alt")]
        Edit_CustomFields,

        /// <summary>
        /// this permissions provides the ability to delete any non-system custom field<br />.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Global, PermissionActor.CustomField, "trash")]
        Delete_CustomFields,

        /// <summary>
        /// this provides permissions to update or add crisis levels (and resets the crisis level effects in doors).
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "exclamation-triangle")]
        Manage_CrisisLevels,

        /// <summary>
        /// This permission provides access to propagating changes to LDAP for all partitions.
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "users")]
        Manage_LDAP,


        /// <summary>
        /// This permission provides grant access to the Configuration->Team settings page.
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "cogs")]
        Manage_Customer,

        /// <summary>
        /// This permission affects the Configuration->Email Settings page's ability to edit any email specific settings
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "at")]
        Manage_Email_Settings,

        /// <summary>
        /// This permission provides to upload and update licensing.
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "key")]
        Manage_Licensing,

        /// <summary>
        /// This permission provides a team with the ability to perform imports
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "database")]
        Manage_Database,

        /// <summary>
        /// This permission provides a team with the ability to perform imports
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "upload")]
        Manage_DataMigrator,

        /// <summary>
        /// This permission provides a client with the ability to manage STid credential types and PACS Areas.
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "fingerprint")]
        Manage_STidCredentials,



        /// <summary>
        /// This permission provides a user with the ability to monitor and configure rules in their current partition context.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "list-ol")]
        View_Notification_Settings,

        /// <summary>
        /// This permission provides the ability to perform actions to individual admins that is not viewable are not displayed. (edit bell icon's customisation).  This does not control the ability to customise the partition infoviewer as it is an activity monitor.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
        Manage_Admin_Notification_Rules,

        /// <summary>
        /// This permission allows the access to rules for this partition that are not limited to specific users.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "sitemap")]
        Manage_Global_Notification_Rules,

        /// <summary>
        /// This permission provides a user the ability to manage rules that deal with database behaviours.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "database")]
        Manage_Database_Notification_Rules,

        /// <summary>
        /// This permission provides the ability to configure styles for  individual admins that is not viewable are not displayed to.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
        Manage_Admin_Notification_Styles,

        /// <summary>
        /// This permission allows the access to styles for this partition that are not limited to specific users.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "sitemap")]
        Manage_Global_Notification_Styles,

        /// <summary>
        /// This permission provides the ability to perform actions to individual admins that is not viewable are not displayed.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
        Manage_Admin_Live_Camera_Rules,

        /// <summary>
        /// This permission allows the access to rules for this partition that are not limited to specific users.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "sitemap")]
        Manage_Global_Live_Camera_Rules,

        /// <summary>
        /// This permission provides a user the ability to manage rules that deal with system alerts.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "user")]
        Manage_Alert_Rules,

        /// <summary>
        /// This permission provides a user the ability to manage rules that deal with system rule groups.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "layer-group")]
        Manage_Rule_Groups,

        /// <summary>
        /// This permission provides a user the ability to manage rules that deal with system rule groups.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "bell")]
        Acknowledge_Alert,

        /// <summary>
        /// This permission provides a user the ability to manage rules that deal with system rule groups.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "bell")]
        Acknowledge_Supervisor_Alert,

        /// <summary>
        /// This permission provides the ability to view and configure which push configurations and addresses to broadcast notifications against.
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Notifications, "mobile-alt")]
        Push_Notifications,




        /// <summary>
        /// This permission permits views of the Action Plan Engine's list of triggers<br /> 
        /// Optional permission for Action Plan users to access the Triggers tab<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// This has the following substitute as its only reason to show the trigger tab is to review and assist in editing plans.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionTrigger, "eye")]
        [PermissionSubstitutes(Permissions.Edit_ActionPlans)]
        View_ActionTriggers,

        /// <summary>
        /// This permission permits to add an Action Trigger<br />
        /// Optional permission for Action Plan users to access the Triggers tab's add button<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// View_ActionTriggers is required for this.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.ActionTrigger, "plus")]
        Add_ActionTriggers,

        /// <summary>
        /// This permission permits to edit an Action Trigger<br />
        /// Optional permission for Action Plan users to access the Triggers tab's edit button<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// View_ActionTriggers is required for this.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionTrigger, "pencil-alt")]
        Edit_ActionTriggers,

        /// <summary>
        /// This permission permits deleting of an Action Trigger<br />
        /// Optional permission for Action Plan users to access the Triggers tab's delete / trash button<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// View_ActionTriggers is required for this.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionTrigger, "trash")]
        Delete_ActionTriggers,


        /// <summary>
        /// This permission permits access to View the ACE's Action Plan<br />
        /// Optional permission for Action Plan users to access the Plans tab<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// This has the following substitutes as it was the only underlying reason to see the action trigger tab(Add_ActionTriggers), and as plans are otherwise invisible without it to assign, and can be an equal basis to Reporting_ActionPlans (which is a module-specific reflection of the data).
        /// </summary> 
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "eye")]
        [PermissionSubstitutes(Permissions.Add_ActionTriggers, Permissions.Reporting_ActionPlans)]
        View_ActionPlans,

        /// <summary>
        /// This permission permits access to Add a plan in the active partition<br />
        /// Optional permission for Action Plan users to access the Plans tab's add button<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// View_ActionPlans is required for this.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "plus")]
        Add_ActionPlans,

        /// <summary>
        /// This permission permits access to Edit plans in the active partition.<br />
        /// Optional permission for Action Plan users to access the Plans tab's edit button<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// View_ActionPlans is required for this.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "pencil-alt")]
        Edit_ActionPlans,

        /// <summary>
        /// This permission permits access to delete plans in the active partition.  Note that plan can only be deleted if no plugin is holding it when inactive.<br />
        /// Optional permission for Action Plan users to access the Plans tab's delete / trash button<br />
        /// Availability Concerns: Naxys licenses also need Vendor bit set.<br />
        /// View_ActionPlans is required for this.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "trash")]
        Delete_ActionPlans,

        /// <summary>
        /// This permission permits attempted execution of action plans in the active partition.  Note that if allow for high security triggering off is set only execution off is required for global plans.<br />
        /// Optional permission for Action Plan users to access the Plans tab's deactive button, and popup's view button.<br />
        /// View_ActionPlans is required for this.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "magic")]
        Execute_ActionPlans,

        /// <summary>
        /// This permission allows the activaton and deactivation of the high security alarm levels.<br />
        /// Optional permission for Action Plan users to access the Plans tab's deactive button, and popup's view button.<br />
        /// View_ActionPlans is required for this.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.ActionPlan, "magic")]
        Execute_High_Security_ActionPlans,

        #endregion

        #region RENBELIX Permissions

        /// <summary>
        /// This provides viewing capabilities to Alarm Panels in the Hardware Inventory.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "eye")]
        [PermissionSubstitutes(Permissions.View_Status)]
        View_AlarmPanels,

        /// <summary>
        /// This provides adding new capabilities
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.Devices, PermissionActor.AlarmPanel, "plus")]
        Add_AlarmPanels,

        /// <summary>
        /// This provides editing capabilities
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "pencil-alt")]
        Edit_AlarmPanels,

        /// <summary>
        /// This provides deleting capabilities
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "trash")]
        Delete_AlarmPanels,


        /// <summary>
        /// This provides viewing capabilities to alarm partitions inside the alarm panel.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "eye")]
        [PermissionSubstitutes(Permissions.Arm_Disarm_Partition, Permissions.View_AlarmPanels)]
        View_AlarmPartitions,

        /// <summary>
        /// This provides editing capabilities
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "pencil-alt")]
        [PermissionSubstitutes(Permissions.Edit_AlarmPanels)]
        Edit_AlarmPartitions,

        /// <summary>
        /// This permission permits arming and disarming an alarm partition on a RENBELIX Panel
        /// </summary>
        [VendorFeature(VendorFeatureFlags.RENBELIX)]
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "lock")]
        Arm_Disarm_Partition,

        /// <summary>
        /// This permission permits manually issueing arming and disarming commands to a RENBELIX Panel
        /// </summary>
        [VendorFeature(VendorFeatureFlags.RENBELIX)]
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "bolt")]
        Perform_AlarmPartition_Actions,

        /// <summary>
        /// This permission permits bypassing alarm system sensors.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.RENBELIX)]
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPartition, "redo-alt")]
        Bypass_Zone,

        /// <summary>
        /// This permission permits issuing specific commands to RENBELIX panel via access code permission interface.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.RENBELIX)]
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "bolt")]
        Perform_AccessCode_Action,

        /// <summary>
        /// This permission permits issuing specific commands to RENBELIX panel via virtual keypad permission interface.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.RENBELIX)]
        [Permission(PermissionScope.Actor, PermissionCategory.Devices, PermissionActor.AlarmPanel, "bolt")]
        Perform_VirtualKeypad_Action,

        #endregion

        #region Dashboard Permissions

        /// <summary>
        /// This provides viewing capabilities to Dashboards in the System.
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Dashboard, "eye")]
        View_Dashboards,

        /// <summary>
        /// This provides adding new capabilities
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.Dashboard, "plus")]
        Add_Dashboards,

        /// <summary>
        /// This provides editing capabilities
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Dashboard, "pencil-alt")]
        Edit_Dashboards,

        /// <summary>
        /// This provides deleting capabilities
        /// </summary>
        [Permission(PermissionScope.Actor, PermissionCategory.System, PermissionActor.Dashboard, "trash")]
        Delete_Dashboards,

        #endregion

        #region Health Dashboard

        /// <summary>
        /// This enables the Health Dashboard and the devices inside it within the Partition
        /// </summary>
        [Permission(PermissionScope.Partition, PermissionCategory.System, PermissionActor.Partition, "chart-bar")]
        View_Health_Status,

        /// <summary>
        /// Enables viewing of system settings for health dashboards
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "chart-bar")]
        View_Health_Settings,

        /// <summary>
        /// Enables viewing and editing system settings for health dashboards
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "cogs")]
        Edit_Health_Settings,

        /// <summary>
        /// Enables the Health Report to be accessible from the monitoring or administration sections.
        /// </summary>
        [Permission(PermissionScope.Global, PermissionCategory.Global, "fingerprint")]
        Reporting_Health_Issues,

        #endregion
    }

}
