/*
 * Rewrites the buzzer flags on ODM relay rows into RelayUsage and DoorIndex values, then drops
 * those flags and adds four input flags. Up must run its SQL before the column drops, and Down
 * undoes only the column changes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231106143326_FinalChanges")]
    public partial class FinalChanges : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only ODM rows with RelayUsage 8 and the buzzer on change: held-open disable off
            // gives 9, and on gives 130 with DoorIndex 3. Rows with the buzzer off keep 8.
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 9 WHERE RelayUsage = 8 AND GlobalExternalBuzzer = 1 AND GlobalExternalBuzzerDisableHeldOpen = 0 AND Discriminator = 'ODMRelayConfiguration'");
            // Rows changed by the previous update now hold 9, so this statement never matches them
            // and the two updates never overlap.
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 130, DoorIndex = 3 WHERE RelayUsage = 8 AND GlobalExternalBuzzer = 1 AND GlobalExternalBuzzerDisableHeldOpen = 1 AND Discriminator = 'ODMRelayConfiguration'");

            // Must come after both updates, because their WHERE clauses read these columns.
            // Dropping first would make that SQL fail and lose the flags.
            migrationBuilder.DropColumn(
                name: "GlobalExternalBuzzer",
                table: "PanelRelayConfigurations");

            migrationBuilder.DropColumn(
                name: "GlobalExternalBuzzerDisableHeldOpen",
                table: "PanelRelayConfigurations");            

            // Existing input rows get false for each new flag through the default value.
            migrationBuilder.AddColumn<bool>(
                name: "SoftwareInput",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "SoftwareInputInitValue",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "UseLinkedInput",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "UseLinkedRelay",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// RelayUsage and DoorIndex values written by Up stay as they are, and the re-added buzzer
        /// columns start false on every row.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SoftwareInput",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "SoftwareInputInitValue",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "UseLinkedInput",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "UseLinkedRelay",
                table: "PanelInputConfigurations");            

            migrationBuilder.AddColumn<bool>(
                name: "GlobalExternalBuzzer",
                table: "PanelRelayConfigurations",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "GlobalExternalBuzzerDisableHeldOpen",
                table: "PanelRelayConfigurations",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }
    }
}
