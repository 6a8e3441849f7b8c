/*
 * Reverts the alert schema to its earlier shape when this Entity Framework Core migration is
 * rolled back. Down first removes the foreign keys that tie the alert tables together, so the
 * alert rule, requirement, notification and rule group tables can be dropped. It then removes the
 * keys, indexes, permission rows and columns that depend on those tables. Finally it rebuilds
 * AlertAcknowledgements so that each row is keyed by a stored notification and may point at the
 * administrator who acknowledged it. The calls run in the order written, and each step relies on
 * the constraints removed before it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class AddAlertdatabasechanges : Migration
    {
        /// <summary>
        /// The order of the steps matters: SQL Server rejects dropping a table that a foreign key
        /// still references, so AlertNotifications can only be dropped after the foreign key from
        /// AlertAcknowledgements to it has been removed.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Administrators_RuleGroups_RuleGroupId",
                table: "Administrators");

            migrationBuilder.DropForeignKey(
                name: "FK_AlertAcknowledgements_Administrators_AdministratorId",
                table: "AlertAcknowledgements");

            migrationBuilder.DropForeignKey(
                name: "FK_AlertAcknowledgements_AlertNotifications_AlertNotificationId",
                table: "AlertAcknowledgements");

            migrationBuilder.DropForeignKey(
                name: "FK_StoredNotifications_AlertAcknowledgements_AlertAcknowledgementTempId",
                table: "StoredNotifications");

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

            // SQL Server will not drop a column that an index or key still covers, so this index,
            // the primary key and the two indexes below are removed before any DropColumn call.
            migrationBuilder.DropIndex(
                name: "IX_StoredNotifications_AlertAcknowledgementAlertNotificationId_AlertAcknowledgementAdministratorId",
                table: "StoredNotifications");

            migrationBuilder.DropPrimaryKey(
                name: "PK_AlertAcknowledgements",
                table: "AlertAcknowledgements");

            migrationBuilder.DropIndex(
                name: "IX_AlertAcknowledgements_AdministratorId",
                table: "AlertAcknowledgements");

            migrationBuilder.DropIndex(
                name: "IX_Administrators_RuleGroupId",
                table: "Administrators");

            // Removes the two acknowledgement permission rows, matched on the Name column rather
            // than on an id.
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

            // Message goes back to a nullable 256-character nvarchar, up from the 255-character
            // limit.
            migrationBuilder.AlterColumn<string>(
                name: "Message",
                table: "AlertAcknowledgements",
                type: "nvarchar(256)",
                maxLength: 256,
                nullable: true,
                oldClrType: typeof(string),
                oldMaxLength: 255);

            // AcknowledgedOn becomes nullable again and loses its explicit precision; datetime2
            // with no precision still means precision 7 in SQL Server, so stored values keep the
            // same resolution.
            migrationBuilder.AlterColumn<System.DateTime>(
                name: "AcknowledgedOn",
                table: "AlertAcknowledgements",
                type: "datetime2",
                nullable: true,
                oldClrType: typeof(System.DateTime),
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

            // The column is nullable, so an acknowledgement can exist without a recorded
            // administrator.
            migrationBuilder.AddColumn<int>(
                name: "AcknowledgedById",
                table: "AlertAcknowledgements",
                type: "int",
                nullable: true);

            // Because the key is NotificationId alone, each stored notification can have at most
            // one acknowledgement.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AlertAcknowledgements",
                table: "AlertAcknowledgements",
                column: "NotificationId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertAcknowledgements_AcknowledgedById",
                table: "AlertAcknowledgements",
                column: "AcknowledgedById");

            // With Restrict, an administrator who is still referenced by an acknowledgement cannot
            // be deleted until that reference is cleared or the row is removed.
            migrationBuilder.AddForeignKey(
                name: "FK_AlertAcknowledgements_Administrators_AcknowledgedById",
                table: "AlertAcknowledgements",
                column: "AcknowledgedById",
                principalTable: "Administrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Likewise, a stored notification that has an acknowledgement cannot be deleted until
            // the acknowledgement row is deleted first.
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
