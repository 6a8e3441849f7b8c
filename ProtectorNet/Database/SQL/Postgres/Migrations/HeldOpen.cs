/*
 * Schema migration that adds five non-nullable bool and int columns to Doors and rebuilds the
 * AceVariables primary key. Up widens that key from Key alone to the pair Key and PartitionId.
 * Down drops the same columns and restores the single-column key, so the two methods must stay
 * mirror images of each other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20210907184635_HeldOpen")]
    public partial class HeldOpen : Migration
    {

        protected override void Up ( MigrationBuilder migrationBuilder )
        {
            // The key is dropped first because the same name PK_AceVariables is reused below for a
            // key over different columns.
            migrationBuilder.DropPrimaryKey(
                name: "PK_AceVariables",
                table: "AceVariables");

            migrationBuilder.AddColumn<bool> (
                name: "DisableHeldOpenPreWarning",
                table: "Doors",
                nullable: false);

            migrationBuilder.AddColumn<bool> (
                name: "EnableHeldOpenInPublicMode",
                table: "Doors",
                nullable: false);

            migrationBuilder.AddColumn<int> (
                name: "HeldOpenBuzzerTime",
                table: "Doors",
                nullable: false);

            migrationBuilder.AddColumn<int> (
                name: "HeldOpenPublicBuzzerTime",
                table: "Doors",
                nullable: false);

            migrationBuilder.AddColumn<bool> (
                name: "SuppressMotionOnDoorOpen",
                table: "Doors",
                nullable: false);

            // With this composite key, rows may share a Key as long as their PartitionId differs.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AceVariables",
                table: "AceVariables",
                columns: new[] { "Key", "PartitionId" });
        }

        protected override void Down ( MigrationBuilder migrationBuilder )
        {
            // Same drop-then-recreate order as Up, since the key name is reused.
            migrationBuilder.DropPrimaryKey (
                name: "PK_AceVariables",
                table: "AceVariables");

            migrationBuilder.DropColumn (
                name: "DisableHeldOpenPreWarning",
                table: "Doors");

            migrationBuilder.DropColumn (
                name: "EnableHeldOpenInPublicMode",
                table: "Doors");

            migrationBuilder.DropColumn (
                name: "HeldOpenBuzzerTime",
                table: "Doors");

            migrationBuilder.DropColumn (
                name: "HeldOpenPublicBuzzerTime",
                table: "Doors");

            migrationBuilder.DropColumn (
                name: "SuppressMotionOnDoorOpen",
                table: "Doors");

            // Restoring the Key-only key needs Key values to be unique again; rows that share a
            // Key across partitions would make this step fail.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AceVariables",
                table: "AceVariables",
                column: "Key");
        }
    }
}
