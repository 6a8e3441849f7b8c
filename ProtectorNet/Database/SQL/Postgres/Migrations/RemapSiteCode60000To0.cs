/*
 * An Entity Framework Core migration whose Up adds a required boolean column RemapSiteCode0 to
 * HardwarePanels, and whose Down drops it again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20201020192749_RemapSiteCode60000To0")]
    public partial class RemapSiteCode60000To0 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the false default gives existing rows a value
            // when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "RemapSiteCode0",
                table: "HardwarePanels",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored flag value, so re-running Up restores
            // false everywhere.
            migrationBuilder.DropColumn(
                name: "RemapSiteCode0",
                table: "HardwarePanels");
        }
    }
}
