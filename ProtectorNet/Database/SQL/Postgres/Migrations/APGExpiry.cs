/*
 * Adds two nullable date-time columns, ExpiresOn and StartedOn, to the AccessPrivilegeGroups table
 * and removes them on rollback; Entity Framework Core calls Up to apply the migration and Down to
 * revert it.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20201222182547_APGExpiry")]
    public partial class APGExpiry : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because both columns are nullable, they can be added to a table that already has
            // rows, and those rows get null in each new column.
            migrationBuilder.AddColumn<DateTime>(
                name: "ExpiresOn",
                table: "AccessPrivilegeGroups",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "StartedOn",
                table: "AccessPrivilegeGroups",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them, so running Up again starts
            // both columns empty.
            migrationBuilder.DropColumn(
                name: "ExpiresOn",
                table: "AccessPrivilegeGroups");

            migrationBuilder.DropColumn(
                name: "StartedOn",
                table: "AccessPrivilegeGroups");
        }
    }
}
