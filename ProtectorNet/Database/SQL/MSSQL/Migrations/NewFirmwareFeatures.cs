/*
 * Adds reader and panel-input columns when the schema moves forward and removes them when it moves
 * back. The migrations runner calls Up and Down, not application code. Down drops exactly the
 * seven columns that Up creates, so the two methods must change together. Dropping discards
 * whatever was stored in those columns, and running Up again restores only the defaults.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <summary>
    /// Binds the migration to MainDatabaseContext; the identifier in the next attribute fixes its
    /// place in the ordered migration history.
    /// </summary>
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231105233011_NewFirmwareFeatures")]
    public class NewFirmwareFeatures : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // NOT NULL with a default, so rows already in Readers receive 255 rather than making
            // the add fail; ReaderPinDigitMax fills existing rows with 9 the same way.
            migrationBuilder.AddColumn<int>(
                name: "POEReaderAction",
                table: "Readers",
                nullable: false,
                defaultValue: 255);

            migrationBuilder.AddColumn<int>(
                name: "ReaderPinDigitMax",
                table: "Readers",
                nullable: false,
                defaultValue: 9);

            // On SQL Server, byte maps to tinyint, which limits values to 0–255; existing rows get
            // NULL in all five nullable input columns.
            migrationBuilder.AddColumn<byte>(
                name: "InputAction2Code",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<byte>(
                name: "InputAction2StartDelay",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InputAction2Target",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InputActionCondition",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "LinkedIOIndex",
                table: "PanelInputConfigurations",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "POEReaderAction",
                table: "Readers");

            migrationBuilder.DropColumn(
                name: "ReaderPinDigitMax",
                table: "Readers");

            migrationBuilder.DropColumn(
                name: "InputAction2Code",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "InputAction2StartDelay",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "InputAction2Target",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "InputActionCondition",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "LinkedIOIndex",
                table: "PanelInputConfigurations");
        }
    }
}
