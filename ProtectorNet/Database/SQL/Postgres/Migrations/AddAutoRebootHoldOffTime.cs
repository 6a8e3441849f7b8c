/*
 * EF Core runs Up when this migration is applied and Down when it is reverted, matching them by
 * the id in the Migration attribute.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260116182237_AddAutoRebootHoldOffTime")]
    public partial class AddAutoRebootHoldOffTime : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-null column added to a table that already has rows needs a default to fill
            // those rows.
            migrationBuilder.AddColumn<int>(
                name: "AutoRebootHoldOffTime",
                table: "HardwarePanels",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Stored values are lost here, so reapplying Up sets every panel back to 0.
            migrationBuilder.DropColumn(
                name: "AutoRebootHoldOffTime",
                table: "HardwarePanels");
        }
    }
}
