/*
 * Adds two required bit flags, BypassEnable and ChimeFunctionEnable, to the SQL Server AlarmZones
 * table for MainDatabaseContext; Entity Framework Core runs Up when applying this migration and
 * Down when reverting it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220616142147_AlarmZoneAttributes")]
    public partial class AlarmZoneAttributes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because each column is non-nullable, the default of false fills it for every
            // existing row.
            migrationBuilder.AddColumn<bool>(
                name: "BypassEnable",
                table: "AlarmZones",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "ChimeFunctionEnable",
                table: "AlarmZones",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any flag values already stored.
            migrationBuilder.DropColumn(
                name: "BypassEnable",
                table: "AlarmZones");

            migrationBuilder.DropColumn(
                name: "ChimeFunctionEnable",
                table: "AlarmZones");
        }
    }
}
