/*
 * Adds a required boolean MilitaryTime column to the Administrators table when applied and drops
 * it when rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220307193642_24 Hour Option on Admin")]
    public partial class _24HourOptiononAdmin : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the false default fills every existing
            // administrator row.
            migrationBuilder.AddColumn<bool>(
                name: "MilitaryTime",
                table: "Administrators",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes the column and any values stored in it.
            migrationBuilder.DropColumn(
                name: "MilitaryTime",
                table: "Administrators");
        }
    }
}
