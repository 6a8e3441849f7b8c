/*
 * Adds two nullable text columns and three integer columns to LiveCameraRules, and drops the same
 * five on rollback. EF Core runs Up when migrating forward past this migration and Down when
 * reverting it, so both methods must name the same columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230509151519_LiveCameraRuleOptions")]
    public partial class LiveCameraRuleOptions: Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable nvarchar(max), so existing rows simply receive NULL and need no default.
            migrationBuilder.AddColumn<string>(
                name: "Color",
                table: "LiveCameraRules",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Icon",
                table: "LiveCameraRules",
                type: "nvarchar(max)",
                nullable: true);

            // Offset, PostBuffer and PreBuffer are NOT NULL ints; SQL Server needs a default to
            // fill existing rows, so every current rule starts at 0 for each.
            migrationBuilder.AddColumn<int>(
                name: "Offset",
                table: "LiveCameraRules",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "PostBuffer",
                table: "LiveCameraRules",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "PreBuffer",
                table: "LiveCameraRules",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping columns discards their stored values; running Up again restores only NULL
            // and 0, not earlier data.
            migrationBuilder.DropColumn(
                name: "Color",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "Icon",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "Offset",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "PostBuffer",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "PreBuffer",
                table: "LiveCameraRules");
        }
    }
}
