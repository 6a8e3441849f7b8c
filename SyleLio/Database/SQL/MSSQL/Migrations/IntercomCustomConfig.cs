/*
 * EF Core runs Up when this migration is applied to SQL Server and Down when it is reverted. The
 * attributes tie it to MainDatabaseContext and give the ID stored in the migrations history table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250519224012_IntercomCustomConfig")]
    public partial class IntercomCustomConfig : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable and has no default, so existing rows get NULL and need no
            // backfill.
            migrationBuilder.AddColumn<string>(
                name: "Config",
                table: "Intercoms",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Config",
                table: "Apartments",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored config text, and running Up again brings the
            // column back empty.
            migrationBuilder.DropColumn(
                name: "Config",
                table: "Intercoms");

            migrationBuilder.DropColumn(
                name: "Config",
                table: "Apartments");
        }
    }
}
