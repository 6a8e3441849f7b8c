/*
 * Reverts the alerting schema on SQL Server in an order that respects dependencies. Foreign keys
 * touching the alert tables are dropped first, then the alert tables, then indexes, the composite
 * primary key, the two permission rows and the extra columns. The acknowledgement table is then
 * rebuilt around a single NotificationId key to StoredNotifications and a nullable
 * AcknowledgedById link to Administrators, each with its own restricting foreign key. The steps
 * run in the order listed, so moving one can leave SQL Server refusing a drop that a constraint or
 * index still depends on.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    using Db;

    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;

    public partial class AddAlertdatabasechanges : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Constraints go first because SQL Server will not drop a referenced table, or a
            // column that a foreign key still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Administrators_RuleGroups_RuleGroupId",
                table: "Administrators");

            migrationBuilder.DropForeignKey(
                name: "FK_AlertAcknowledgements_Administrators_AdministratorId",
                table: "AlertAcknowledgements");

            migrationBuilder.DropForeignKey(
                name: "FK_AlertAcknowledgements_AlertNotifications_AlertNotificationId",
                table: "AlertAcknowledgements");

            // This link from StoredNotifications must be removed before the AlertAcknowledgements
            // primary key is dropped further down.
            migrationBuilder.DropForeignKey(
                name: "FK_StoredNotifications_AlertAcknowledgements_AlertAcknowledgementTempId",
                table: "StoredNotifications");

            // These tables are dropped ahead of AlertRules, which goes last in this group.
            migrationBuilder.DropTable(
                name: "AlertRequirements");

            migrationBuilder.DropTable(
                name: "AlertRuleRequirements");

            migrationBuilder.DropTable(
                name: "AlertNotifications");

            migrationBuilder.DropTable(
                name: "RuleGroups");

            migrationBuilder.DropTable(
                name: "AlertRules");

            // Indexes over columns that are about to be dropped are removed first, since SQL
            // Server will not drop an indexed column.
            migrationBuilder.DropIndex(
                name: "IX_StoredNotifications_AlertAcknowledgementAlertNotificationId_AlertAcknowledgementAdministratorId",
                table: "StoredNotifications");

            // The old primary key is dropped so the table can be keyed on NotificationId alone
            // further down.
            migrationBuilder.DropPrimaryKey(
                name: "PK_AlertAcknowledgements",
                table: "AlertAcknowledgements");

            migrationBuilder.DropIndex(
                name: "IX_AlertAcknowledgements_AdministratorId",
                table: "AlertAcknowledgements");

            migrationBuilder.DropIndex(
                name: "IX_Administrators_RuleGroupId",
                table: "Administrators");

            // The two alert permissions are removed by matching their Name value, not an id.
            migrationBuilder.DeleteData(
                table: "AvailablePermissions",
                keyColumn: "Name",
                keyValue: "Acknowledge_Alert");

            migrationBuilder.DeleteData(
                table: "AvailablePermissions",
                keyColumn: "Name",
                keyValue: "Acknowledge_Supervisor_Alert");

            migrationBuilder.DropColumn(
                name: "AlertAcknowledgementAdministratorId",
                table: "StoredNotifications");

            migrationBuilder.DropColumn(
                name: "AlertAcknowledgementAlertNotificationId",
                table: "StoredNotifications");

            migrationBuilder.DropColumn(
                name: "AlertNotificationId",
                table: "AlertAcknowledgements");

            migrationBuilder.DropColumn(
                name: "AdministratorId",
                table: "AlertAcknowledgements");

            migrationBuilder.DropColumn(
                name: "RuleGroupId",
                table: "Administrators");

            // The column goes from a 255-character limit back to 256, so every stored message
            // still fits.
            migrationBuilder.AlterColumn<string>(
                name: "Message",
                table: "AlertAcknowledgements",
                type: "nvarchar(256)",
                maxLength: 256,
                nullable: true,
                oldClrType: typeof(string),
                oldMaxLength: 255);

            // Both types are datetime2 with the default precision of 7, so only the nullability
            // changes here.
            migrationBuilder.AlterColumn<DateTime>(
                name: "AcknowledgedOn",
                table: "AlertAcknowledgements",
                type: "datetime2",
                nullable: true,
                oldClrType: typeof(DateTime),
                oldType: "datetime2(7)");

            // The acknowledgement rows belong to the alert notifications dropped above and carry no
            // stored notification to key on, so they are removed before the key column is added.
            migrationBuilder.Sql("DELETE FROM [AlertAcknowledgements];");

            // The table is empty here, so the default of 0 only satisfies the non-null column, and
            // the primary key added below can be created.
            migrationBuilder.AddColumn<long>(
                name: "NotificationId",
                table: "AlertAcknowledgements",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // The column is nullable, so an acknowledgement row can exist without a linked
            // administrator.
            migrationBuilder.AddColumn<int>(
                name: "AcknowledgedById",
                table: "AlertAcknowledgements",
                type: "int",
                nullable: true);

            // Because the notification id alone is the key, each stored notification has at most
            // one acknowledgement.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AlertAcknowledgements",
                table: "AlertAcknowledgements",
                column: "NotificationId");

            // This index serves lookups and constraint checks for the administrator foreign key
            // added next.
            migrationBuilder.CreateIndex(
                name: "IX_AlertAcknowledgements_AcknowledgedById",
                table: "AlertAcknowledgements",
                column: "AcknowledgedById");

            // With Restrict, an administrator cannot be deleted while an acknowledgement still
            // points to them.
            migrationBuilder.AddForeignKey(
                name: "FK_AlertAcknowledgements_Administrators_AcknowledgedById",
                table: "AlertAcknowledgements",
                column: "AcknowledgedById",
                principalTable: "Administrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // The key column is also the foreign key, so each acknowledgement belongs to exactly
            // one stored notification, and that notification cannot be deleted while the
            // acknowledgement exists.
            migrationBuilder.AddForeignKey(
                name: "FK_AlertAcknowledgements_StoredNotifications_NotificationId",
                table: "AlertAcknowledgements",
                column: "NotificationId",
                principalTable: "StoredNotifications",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
