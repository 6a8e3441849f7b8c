/*
 * Extends the AdministrativeActivity table with three optional columns for a related child's id,
 * name and type, using an Entity Framework Core migration whose Down undoes exactly what Up adds.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200906220238_AdministrativeActivity Child")]
    public partial class AdministrativeActivityChild : Migration
    {
        /// <summary>
        /// All three columns are nullable, so rows already in the table get null in each and need
        /// no backfill.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No default is given here, but because the column is nullable, existing rows still
            // end up null.
            migrationBuilder.AddColumn<int>(
                name: "ChildId",
                table: "AdministrativeActivity",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ChildName",
                table: "AdministrativeActivity",
                nullable: true,
                defaultValue: null);

            migrationBuilder.AddColumn<string>(
                name: "ChildType",
                table: "AdministrativeActivity",
                nullable: true,
                defaultValue: null);
        }

        /// <summary>
        /// Drops the same three columns Up adds, which discards any child data stored in them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ChildId",
                table: "AdministrativeActivity");

            migrationBuilder.DropColumn(
                name: "ChildName",
                table: "AdministrativeActivity");

            migrationBuilder.DropColumn(
                name: "ChildType",
                table: "AdministrativeActivity");
        }
    }
}
