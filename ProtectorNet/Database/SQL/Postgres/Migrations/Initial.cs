/*
 * Tears down the PostgreSQL schema for this context. It runs raw DROP VIEW statements for three
 * views, then makes one DropTable call per table, and the order of the steps matters. The views go
 * first because PostgreSQL will not drop a table while a view still selects from it. Link and
 * detail tables come before the tables their names pair with, and the run ends with Sites,
 * Partitions and Customers. When a table or foreign key is added, each table must still be dropped
 * after every table that references it, or PostgreSQL rejects the DROP TABLE and the teardown
 * stops there.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// EF Core calls Down when the database is moved back to a point before this migration, for
        /// example by updating to migration 0. The operations are emitted as separate statements in
        /// exactly the order written.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Plain SQL is used because MigrationBuilder has no drop-view operation. The doubled
            // quotes produce a quoted identifier, which keeps the mixed case. Unquoted, PostgreSQL
            // would fold the name to lowercase and not find the view. There is no IF EXISTS, so a
            // view that is already gone raises an error here.
            migrationBuilder.Sql(@"DROP VIEW ""StatusDevices""");
            migrationBuilder.Sql(@"DROP VIEW ""Report""");
            // All three views must be gone before the first DropTable below, since any table one
            // of them reads from cannot be dropped while the view exists.
            migrationBuilder.Sql(@"DROP VIEW ""ReportDeleted""");

            // This first run of drops, through UserTimeSpans, removes assignment, notification,
            // time-span and other link tables. These come well before the parents their names pair
            // with. For example, DoorNotifications and DoorTimeSpans go here, while Doors is
            // dropped much later.
            migrationBuilder.DropTable(
                name: "AccessPrivilegeGroupUsers");

            migrationBuilder.DropTable(
                name: "AceVariables");

            migrationBuilder.DropTable(
                name: "ActionPlanNotifications");

            migrationBuilder.DropTable(
                name: "ActionPlanTriggers");

            migrationBuilder.DropTable(
                name: "AdministrativeLog");

            migrationBuilder.DropTable(
                name: "AdministratorPartitionPrivileges");

            migrationBuilder.DropTable(
                name: "AdministratorPushSubscriptions");

            migrationBuilder.DropTable(
                name: "AlertAcknowledgements");

            migrationBuilder.DropTable(
                name: "AlertRequirements");

            migrationBuilder.DropTable(
                name: "AlertRuleRequirements");

            migrationBuilder.DropTable(
                name: "APBUserPositions");

            migrationBuilder.DropTable(
                name: "APGFloorAssignments");

            migrationBuilder.DropTable(
                name: "APGReaderAssignments");

            migrationBuilder.DropTable(
                name: "AreaNotifications");

            migrationBuilder.DropTable(
                name: "CameraAssociations");

            migrationBuilder.DropTable(
                name: "CameraNotificationAssociations");

            migrationBuilder.DropTable(
                name: "CardNotifications");

            migrationBuilder.DropTable(
                name: "DoorNotifications");

            migrationBuilder.DropTable(
                name: "DoorOneTimeRunTimeZones");

            migrationBuilder.DropTable(
                name: "DoorTimeSpans");

            migrationBuilder.DropTable(
                name: "ElevatorNotifications");

            migrationBuilder.DropTable(
                name: "EmailConfigurations");

            migrationBuilder.DropTable(
                name: "FloorNotifications");

            migrationBuilder.DropTable(
                name: "FloorOneTimeRunTimeZones");

            migrationBuilder.DropTable(
                name: "FloorTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayInputGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayIOGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayOutputGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayUserGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayUserGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "InputNotifications");

            migrationBuilder.DropTable(
                name: "InputTimeSpans");

            migrationBuilder.DropTable(
                name: "LDAPConflicts");

            migrationBuilder.DropTable(
                name: "LiveCameraRules");

            migrationBuilder.DropTable(
                name: "MapObjects");

            migrationBuilder.DropTable(
                name: "MessageNotifications");

            migrationBuilder.DropTable(
                name: "NotificationRules");

            migrationBuilder.DropTable(
                name: "NotificationStyles");

            migrationBuilder.DropTable(
                name: "OutputNotifications");

            migrationBuilder.DropTable(
                name: "OutputTimeSpans");

            migrationBuilder.DropTable(
                name: "PanelNotifications");

            migrationBuilder.DropTable(
                name: "PasswordResetRequests");

            migrationBuilder.DropTable(
                name: "ReaderNotifications");

            migrationBuilder.DropTable(
                name: "ReportTemplateSettings");

            migrationBuilder.DropTable(
                name: "RuleGroupAdministrators");

            migrationBuilder.DropTable(
                name: "ServiceAccountRequests");

            migrationBuilder.DropTable(
                name: "UserDescriptionFieldOptions");

            migrationBuilder.DropTable(
                name: "UserDescriptionFieldValues");

            migrationBuilder.DropTable(
                name: "UserNotifications");

            migrationBuilder.DropTable(
                name: "UserPartitions");

            migrationBuilder.DropTable(
                name: "UserReaderPanelActions");

            migrationBuilder.DropTable(
                name: "UserTemplates");

            migrationBuilder.DropTable(
                name: "UserTimeSpans");

            // AlertNotifications is dropped only after the alert-related tables above it, such as
            // AlertAcknowledgements and AlertRequirements, and before AlertRules further down.
            migrationBuilder.DropTable(
                name: "AlertNotifications");

            // AccessPrivilegeGroups follows AccessPrivilegeGroupUsers, the table that pairs these
            // groups with users, which was dropped at the very start.
            migrationBuilder.DropTable(
                name: "AccessPrivilegeGroups");

            migrationBuilder.DropTable(
                name: "Cards");

            migrationBuilder.DropTable(
                name: "Holidays");

            migrationBuilder.DropTable(
                name: "Cameras");

            migrationBuilder.DropTable(
                name: "Floors");

            migrationBuilder.DropTable(
                name: "Maps");

            migrationBuilder.DropTable(
                name: "RuleGroups");

            migrationBuilder.DropTable(
                name: "UserDescriptionFields");

            // Administrators comes after AdministratorPartitionPrivileges,
            // AdministratorPushSubscriptions, RuleGroupAdministrators and AdministrativeLog. Every
            // table named after administrators is therefore already gone.
            migrationBuilder.DropTable(
                name: "Administrators");

            migrationBuilder.DropTable(
                name: "UserTimeZones");

            migrationBuilder.DropTable(
                name: "AlertRules");

            migrationBuilder.DropTable(
                name: "StoredNotifications");

            migrationBuilder.DropTable(
                name: "HolidayUserGroups");

            migrationBuilder.DropTable(
                name: "LDAPCredentialConfigurationItems");

            migrationBuilder.DropTable(
                name: "FloorTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroups");

            // Credentials is dropped after LDAPCredentialConfigurationItems and Cards, the tables
            // named for credential data, and before Users.
            migrationBuilder.DropTable(
                name: "Credentials");

            migrationBuilder.DropTable(
                name: "ActionPlans");

            migrationBuilder.DropTable(
                name: "Doors");

            migrationBuilder.DropTable(
                name: "Elevators");

            migrationBuilder.DropTable(
                name: "PanelRelayConfigurations");

            // Users is dropped after every user-named table above, including UserPartitions,
            // UserTemplates, UserTimeSpans, UserNotifications and APBUserPositions. It also
            // follows Cards and Credentials.
            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "HolidayUserGroupTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroupTimeZones");

            migrationBuilder.DropTable(
                name: "DoorTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroups");

            migrationBuilder.DropTable(
                name: "Areas");

            migrationBuilder.DropTable(
                name: "PanelInputConfigurations");

            migrationBuilder.DropTable(
                name: "CameraIntegrators");

            // Readers goes after ReaderNotifications and APGReaderAssignments, and still ahead of
            // HardwarePanels.
            migrationBuilder.DropTable(
                name: "Readers");

            migrationBuilder.DropTable(
                name: "OutputTimeZones");

            migrationBuilder.DropTable(
                name: "SecurityLevels");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroupTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayIOGroups");

            migrationBuilder.DropTable(
                name: "InputTimeZones");

            migrationBuilder.DropTable(
                name: "PanelActions");

            migrationBuilder.DropTable(
                name: "HolidayInputGroupTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayOutputGroupTimeZones");

            // HardwarePanels is one of the last hardware tables. Readers, Doors, Elevators,
            // PanelActions, PanelInputConfigurations, PanelRelayConfigurations and
            // PanelNotifications are all dropped before it.
            migrationBuilder.DropTable(
                name: "HardwarePanels");

            // Sites, Partitions and Customers close the sequence as the broadest tables. Moving
            // one of them earlier fails as soon as any table still present references it.
            migrationBuilder.DropTable(
                name: "Sites");

            migrationBuilder.DropTable(
                name: "Partitions");

            // Customers is the final step. A new table that references it has to be dropped
            // somewhere above this line.
            migrationBuilder.DropTable(
                name: "Customers");
        }
    }
}
