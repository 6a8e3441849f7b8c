/*
 * Rolls the database back to its earlier schema by removing the wireless-lockset structures in a
 * fixed order. First it drops the door-to-gateway foreign key, then the four lockset tables, then
 * the index on the gateway column, then the added columns. Last, it narrows the panel hardware
 * address. Running it discards all data held in the dropped tables and columns, and the Up
 * direction cannot restore that data.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class SchlageLocksets : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This goes first because SQL Server refuses to drop Doors.SchlageGatewayId while a
            // foreign key constraint still uses it, so the later DropColumn on that column depends
            // on this step.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_SchlageGatewayId",
                table: "Doors");

            // DropTable removes each table with all of its rows.
            migrationBuilder.DropTable(
                name: "APGEngageLockAssignments");

            migrationBuilder.DropTable(
                name: "SchlageDevices");

            migrationBuilder.DropTable(
                name: "SchlageLockCredentials");

            migrationBuilder.DropTable(
                name: "SchlageEngageSites");

            // The index covers SchlageGatewayId and must be gone before that column is dropped
            // further down. Otherwise SQL Server rejects the DropColumn because a dependent index
            // still exists.
            migrationBuilder.DropIndex(
                name: "IX_Doors_SchlageGatewayId",
                table: "Doors");

            // Each DropColumn removes one column and its stored values from every existing row.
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

            // This narrows the column from 16 to 12 characters. oldClrType and oldMaxLength
            // describe the column's current shape. If any stored value is longer than 12
            // characters (for example one of 16 characters), SQL Server raises a truncation error
            // and the ALTER fails.
            migrationBuilder.AlterColumn<string>(
                name: "PanelMacAddress",
                table: "HardwarePanels",
                type: "nvarchar(12)",
                maxLength: 12,
                oldClrType: typeof(string),
                oldMaxLength: 16);
        }
    }
}
