/*
 * Entity Framework Core migration that adds a required boolean column RemapSiteCode0 to the
 * HardwarePanels table on upgrade and drops it on rollback.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class RemapSiteCode60000To0 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get false, so the NOT NULL rule holds without rewriting their other
            // data.
            migrationBuilder.AddColumn<bool>(
                name: "RemapSiteCode0",
                table: "HardwarePanels",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored value, and reapplying Up resets each row to
            // false.
            migrationBuilder.DropColumn(
                name: "RemapSiteCode0",
                table: "HardwarePanels");
        }
    }
}
