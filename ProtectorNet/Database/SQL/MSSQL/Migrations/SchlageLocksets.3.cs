/*
 * Reverses this migration's schema changes when the database is migrated to a point before it. It
 * removes the Doors foreign key and index, then four tables, then the columns added to
 * HardwarePanels, Doors, Customers, Cards and AccessPrivilegeGroups, and finally narrows
 * PanelMacAddress again. The steps run in the order written, so anything that depends on a column
 * is removed before that column. Dropped tables and columns take their data with them.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class SchlageLocksets : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This must run before the IX_Doors_SchlageGatewayId index and the SchlageGatewayId
            // column are dropped, because SQL Server rejects dropping a column that a foreign key
            // constraint still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_SchlageGatewayId",
                table: "Doors");

            // Each DropTable removes the table together with all its rows, so a rollback discards
            // whatever was stored in these four tables.
            migrationBuilder.DropTable(
                name: "APGEngageLockAssignments");

            migrationBuilder.DropTable(
                name: "SchlageDevices");

            migrationBuilder.DropTable(
                name: "SchlageLockCredentials");

            migrationBuilder.DropTable(
                name: "SchlageEngageSites");

            // The index is built on SchlageGatewayId, so it has to be gone before that column is
            // dropped further down.
            migrationBuilder.DropIndex(
                name: "IX_Doors_SchlageGatewayId",
                table: "Doors");

            // Each DropColumn removes one column and its values from HardwarePanels.
            migrationBuilder.DropColumn(
                name: "ADADelay",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "DPSAuditEnable",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "DeviceReference",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "DoorPropDelay",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "EdgeDeviceType",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "EngageTimestamp",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "RelockDelay",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "SerialNumberLong",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "SerialNumberShort",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "SiteReference",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "DeviceReference",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DeviceType",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "GatewayName",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "GatewaySerialNumber",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "LinkId",
                table: "Doors");

            // This drop is only possible because the foreign key and the index on this column were
            // removed first.
            migrationBuilder.DropColumn(
                name: "SchlageGatewayId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "SerialNumberLong",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "SerialNumberShort",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "SiteReference",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DefaultCardFormat",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "CardType",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "CredentialBitString",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "LastEditedOn",
                table: "AccessPrivilegeGroups");

            // This narrows the column from 16 back to 12 characters. SQL Server fails the alter if
            // any stored value is longer than 12, so a 16-character address already saved would
            // stop the rollback here.
            migrationBuilder.AlterColumn<string>(
                name: "PanelMacAddress",
                table: "HardwarePanels",
                type: "nvarchar(12)",
                maxLength: 12,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(16)",
                oldMaxLength: 16,
                oldNullable: false);
        }
    }
}
