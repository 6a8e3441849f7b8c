/*
 * Entity Framework Core migration that adds nullable DateTime columns ExpiresOn and StartedOn to
 * AccessPrivilegeGroups in Up and drops them in Down; the attributes bind it to
 * MainDatabaseContext for the migrations tooling.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20201221150755_APGExpiry")]
    public partial class APGExpiry : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed.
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
            // Rolling back discards any stored start and expiry values.
            migrationBuilder.DropColumn(
                name: "ExpiresOn",
                table: "AccessPrivilegeGroups");

            migrationBuilder.DropColumn(
                name: "StartedOn",
                table: "AccessPrivilegeGroups");
        }
    }
}
