/*
 * Converts administrator partition privileges from a foreign key into a lookup table of permission
 * names to a plain string column, and back again. Up moves each row's value into a new Permission
 * column, drops the lookup table and rebuilds the composite primary key on the new column. Down
 * restores the AvailablePermissionId column, copies the names back, recreates and reseeds the
 * lookup table, and then restores the index and foreign key. Both directions also switch
 * AlertRules.NotificationValues between nullable and required.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200713130246_Change permission schema")]
    public partial class Changepermissionschema : Migration
    {
        /// <summary>
        /// Each step depends on the one before it: constraints that touch AvailablePermissionId
        /// must go before that column or its table can be dropped.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first, because AvailablePermissions cannot be dropped while
            // this constraint still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_AdministratorPartitionPrivileges_AvailablePermissions_AvailablePermissionId",
                table: "AdministratorPartitionPrivileges");

            // The old primary key includes AvailablePermissionId (Down rebuilds it on those
            // columns), so it must be dropped before that column can be removed.
            migrationBuilder.DropPrimaryKey(
                name: "PK_AdministratorPartitionPrivileges",
                table: "AdministratorPartitionPrivileges");

            // The index on AvailablePermissionId would also block dropping that column.
            migrationBuilder.DropIndex(
                name: "IX_AdministratorPartitionPrivileges_AvailablePermissionId",
                table: "AdministratorPartitionPrivileges");

            // The column starts out nullable because existing rows have no value for it until the
            // copy below runs.
            migrationBuilder.AddColumn<string>(
                name: "Permission",
                table: "AdministratorPartitionPrivileges",
                nullable: true);

            // Each row keeps its permission name; a row with AvailablePermissionId 'Manage_Doors'
            // gets Permission 'Manage_Doors'.
            migrationBuilder.Sql("Update AdministratorPartitionPrivileges Set Permission = AvailablePermissionId");

            // The column is made required only after every existing row has been filled by the
            // copy.
            migrationBuilder.AlterColumn<string>(
                name: "Permission",
                table: "AdministratorPartitionPrivileges",
                nullable: false);

            // The table is dropped only after the foreign key is gone and the values have been
            // copied out.
            migrationBuilder.DropTable(
                name: "AvailablePermissions");

            // The old column is removed only after its data lives in Permission and no key or
            // index still refers to it.
            migrationBuilder.DropColumn(
                name: "AvailablePermissionId",
                table: "AdministratorPartitionPrivileges");

            // NotificationValues becomes nullable, so alert rules can be stored without
            // notification values from now on.
            migrationBuilder.AlterColumn<string>(
                name: "NotificationValues",
                table: "AlertRules",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // The new key allows one row per partition, administrator and permission name, so a
            // second identical grant is rejected.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AdministratorPartitionPrivileges",
                table: "AdministratorPartitionPrivileges",
                columns: new[] { "PartitionId", "AdministratorId", "Permission" });
        }

        /// <summary>
        /// Down reverses Up step by step; it needs the data to meet the old, stricter schema.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The primary key is dropped first because it includes Permission, which is removed
            // below.
            migrationBuilder.DropPrimaryKey(
                name: "PK_AdministratorPartitionPrivileges",
                table: "AdministratorPartitionPrivileges");

            // Any AlertRules row whose NotificationValues is null stops this change from being
            // applied.
            migrationBuilder.AlterColumn<string>(
                name: "NotificationValues",
                table: "AlertRules",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(string),
                oldNullable: true);

            // Existing rows receive an empty string here, then the permission names are copied
            // from the Permission column before it is dropped.
            migrationBuilder.AddColumn<string>(
                name: "AvailablePermissionId",
                table: "AdministratorPartitionPrivileges",
                type: "nvarchar(450)",
                nullable: false,
                defaultValue: "");

            // This copy runs before Permission is dropped, so each privilege keeps its permission
            // name.
            migrationBuilder.Sql("Update AdministratorPartitionPrivileges Set AvailablePermissionId = Permission");

            // Permission can be dropped here because the primary key that used it was removed at
            // the start of Down.
            migrationBuilder.DropColumn(
                name: "Permission",
                table: "AdministratorPartitionPrivileges");

            // The key is rebuilt on the same three columns as in Up, with AvailablePermissionId
            // taking the place of Permission.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AdministratorPartitionPrivileges",
                table: "AdministratorPartitionPrivileges",
                columns: new[] { "PartitionId", "AdministratorId", "AvailablePermissionId" });

            // Name is nvarchar(450) to match AvailablePermissionId, so the foreign key added at
            // the end joins columns of the same type.
            migrationBuilder.CreateTable(
                name: "AvailablePermissions",
                columns: table => new
                {
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AvailablePermissions", x => x.Name);
                });

            // The rows are inserted before the foreign key is created, because that constraint
            // checks existing privilege rows against these names. Each name is paired with a
            // category such as "Reporting" or "General Permissions".
            migrationBuilder.InsertData(
                table: "AvailablePermissions",
                columns: new[] { "Name", "Category" },
                values: new object[,]
                {
                    { "None", "None" },
                    { "Reporting_Configuration", "Reporting" },
                    { "Reporting_IO", "Reporting" },
                    { "Reporting_UserTimeTracking", "Reporting" },
                    { "Override_Floor", "Special Permissions" },
                    { "Manage_Cameras_And_Integration", "General Permissions" },
                    { "View_Cameras", "Special Permissions" },
                    { "Manage_Input_TimeZones", "General Permissions" },
                    { "Manage_Output_TimeZones", "General Permissions" },
                    { "Manage_Device_Holiday_Groups", "General Permissions" },
                    { "Manage_Input_Holiday_TimeZones", "General Permissions" },
                    { "Reporting_FloorActivity", "Reporting" },
                    { "Manage_Output_Holiday_TimeZones", "General Permissions" },
                    { "Manage_APB", "General Permissions" },
                    { "Execute_Normal_Security_ActionPlans", "Action Plans" },
                    { "Execute_High_Security_ActionPlans", "Action Plans" },
                    { "Reporting_ActionPlans", "Reporting" },
                    { "Reporting_MonitoringModule", "Reporting" },
                    { "Reporting_ElevatorActivity", "Reporting" },
                    { "Manage_Maps", "General Permissions" },
                    { "View_Maps", "Special Permissions" },
                    { "Disengage_Emergency_Alarm", "Special Permissions" },
                    { "Manage_Notification_Rules", "General Permissions" },
                    { "Reporting_APB", "Reporting" },
                    { "Acknowledge_Alert", "Special Permissions" },
                    { "Reporting_UserActivity", "Reporting" },
                    { "Reporting_UserList", "Reporting" },
                    { "Manage_Access_Privilege_Groups", "General Permissions" },
                    { "Manage_Sites", "General Permissions" },
                    { "Manage_Users", "General Permissions" },
                    { "Manage_Doors", "General Permissions" },
                    { "Manage_Elevators", "General Permissions" },
                    { "Manage_Panels", "General Permissions" },
                    { "Manage_Holidays", "General Permissions" },
                    { "Manage_Door_TimeZones", "General Permissions" },
                    { "Manage_Floor_TimeZones", "General Permissions" },
                    { "Manage_Door_Holiday_Groups", "General Permissions" },
                    { "Reporting_DoorActivity", "Reporting" },
                    { "Manage_OneTimeRun_TimeZones", "General Permissions" },
                    { "Manage_Floor_Holiday_TimeZones", "General Permissions" },
                    { "Manage_Floor_Holiday_Groups", "General Permissions" },
                    { "Manage_User_Holiday_Groups", "General Permissions" },
                    { "Manage_User_Holiday_TimeZones", "General Permissions" },
                    { "Manage_User_TimeZones", "General Permissions" },
                    { "Override_Door", "Special Permissions" },
                    { "Pulse_Door", "Special Permissions" },
                    { "Override_Output", "Special Permissions" },
                    { "View_Status", "Special Permissions" },
                    { "Update_Panel", "Special Permissions" },
                    { "Manage_Door_Holiday_TimeZones", "General Permissions" },
                    { "Acknowledge_Supervisor_Alert", "Special Permissions" }
                });

            // This restores the index that Up dropped on the foreign key column.
            migrationBuilder.CreateIndex(
                name: "IX_AdministratorPartitionPrivileges_AvailablePermissionId",
                table: "AdministratorPartitionPrivileges",
                column: "AvailablePermissionId");

            // Creating this constraint fails if any privilege row holds a permission name that is
            // not among the inserted rows. Restrict refuses to delete an AvailablePermissions row
            // while any privilege still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_AdministratorPartitionPrivileges_AvailablePermissions_AvailablePermissionId",
                table: "AdministratorPartitionPrivileges",
                column: "AvailablePermissionId",
                principalTable: "AvailablePermissions",
                principalColumn: "Name",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
