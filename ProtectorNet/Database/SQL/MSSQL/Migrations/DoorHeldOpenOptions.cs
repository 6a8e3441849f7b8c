/*
 * An Entity Framework Core migration that adds five nullable columns to the Doors table (three
 * bool flags and two int buzzer times for held-open handling and motion suppression) and removes
 * them on rollback. Down drops exactly the columns Up adds, so the schema returns to its prior
 * shape.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20210727193522_DoorHeldOpenOptions")]
    public partial class DoorHeldOpenOptions : Migration
    {
        /// <summary>
        /// Because every column is nullable, existing door rows get NULL instead of a default and
        /// need no backfill.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "DisableHeldOpenPreWarning",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "EnableHeldOpenInPublicMode",
                table: "Doors",
                nullable: true);

            // This migration adds no range check, so any int value or NULL is accepted.
            migrationBuilder.AddColumn<int>(
                name: "HeldOpenBuzzerTime",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "HeldOpenPublicBuzzerTime",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "SuppressMotionOnDoorOpen",
                table: "Doors",
                nullable: true);
        }

        /// <summary>
        /// Dropping discards stored values; reapplying Up afterwards leaves every door's value
        /// NULL.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DisableHeldOpenPreWarning",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "EnableHeldOpenInPublicMode",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "HeldOpenBuzzerTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "HeldOpenPublicBuzzerTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "SuppressMotionOnDoorOpen",
                table: "Doors");
        }
    }
}
