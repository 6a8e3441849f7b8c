/*
 * Entity Framework Core runs Up when moving the SQL Server database forward to this migration and
 * Down when reverting it, ordering it among MainDatabaseContext's migrations by the id in the
 * attribute. Down removes exactly the three columns Up adds.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260224183242_AddPushToken_MobileCredentialCreatedOn")]
    public partial class AddPushToken_MobileCredentialCreatedOn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table get NULL rather than an invented time.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedOn",
                table: "VisitorAccessLink",
                type: "datetime2",
                nullable: true);

            // A non-nullable column needs a value for existing rows, and the false default leaves
            // every existing link enabled.
            migrationBuilder.AddColumn<bool>(
                name: "Disabled",
                table: "VisitorAccessLink",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "PushToken",
                table: "Administrators",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards its data, so a revert and reapply leaves CreatedOn NULL
            // and Disabled false on every row.
            migrationBuilder.DropColumn(
                name: "CreatedOn",
                table: "VisitorAccessLink");

            migrationBuilder.DropColumn(
                name: "Disabled",
                table: "VisitorAccessLink");

            migrationBuilder.DropColumn(
                name: "PushToken",
                table: "Administrators");
        }
    }
}
