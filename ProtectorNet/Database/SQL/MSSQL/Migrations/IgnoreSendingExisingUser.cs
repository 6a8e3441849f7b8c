/*
 * Adds a required bit column, IgnoreSending, to AccessPrivilegeGroupUsers when the migration is
 * applied, and drops it again when the migration is reverted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240130183257_IgnoreSendingExisingUser")]
    public partial class IgnoreSendingExisingUser : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false fills every existing row, which is needed because the column is
            // non-nullable; without a default, adding it to a table that already has rows would
            // fail.
            migrationBuilder.AddColumn<bool>(
                name: "IgnoreSending",
                table: "AccessPrivilegeGroupUsers",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored flag, so reverting and reapplying leaves
            // all rows at false.
            migrationBuilder.DropColumn(
                name: "IgnoreSending",
                table: "AccessPrivilegeGroupUsers");
        }
    }
}
