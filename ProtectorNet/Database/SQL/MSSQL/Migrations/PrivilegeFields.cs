/*
 * Entity Framework Core migration whose Up adds the non-nullable Allow and Priority columns to the
 * Privileges table and whose Down drops both again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210419001144_PrivilegeFields")]
    public partial class PrivilegeFields : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows already in the table get false, because a non-nullable column needs a value for
            // them.
            migrationBuilder.AddColumn<bool>(
                name: "Allow",
                table: "Privileges",
                nullable: false,
                defaultValue: false);

            // Existing rows start at priority 0.
            migrationBuilder.AddColumn<int>(
                name: "Priority",
                table: "Privileges",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values; rerunning Up restores only the defaults, false and
            // 0.
            migrationBuilder.DropColumn(
                name: "Allow",
                table: "Privileges");

            migrationBuilder.DropColumn(
                name: "Priority",
                table: "Privileges");
        }
    }
}
