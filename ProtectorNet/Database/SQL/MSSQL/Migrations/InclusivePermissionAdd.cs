/*
 * EF Core migration that adds a required boolean InclusivePermissionAdd column to both the
 * SecurityGroups and Administrators tables, and drops both columns again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20221207152653_InclusivePermissionAdd")]
    public partial class InclusivePermissionAdd : Migration
    {
        /// <summary>
        /// Both columns are non-nullable, so the default of false is what fills every existing row
        /// when the column is added.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "InclusivePermissionAdd",
                table: "SecurityGroups",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "InclusivePermissionAdd",
                table: "Administrators",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// Reverses Up by dropping both columns; any flag values stored in them are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "InclusivePermissionAdd",
                table: "SecurityGroups");

            migrationBuilder.DropColumn(
                name: "InclusivePermissionAdd",
                table: "Administrators");
        }
    }
}
