/*
 * Adds a required integer AutoRebootHoldOffTime column to HardwarePanels on upgrade and drops it
 * on rollback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260116181859_AddAutoRebootHoldOffTime")]
    public partial class AddAutoRebootHoldOffTime : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 lets a non-null column be added to a table that already has rows;
            // each stored panel gets 0.
            migrationBuilder.AddColumn<int>(
                name: "AutoRebootHoldOffTime",
                table: "HardwarePanels",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored hold-off values, so reapplying Up resets every
            // panel to 0.
            migrationBuilder.DropColumn(
                name: "AutoRebootHoldOffTime",
                table: "HardwarePanels");
        }
    }
}
