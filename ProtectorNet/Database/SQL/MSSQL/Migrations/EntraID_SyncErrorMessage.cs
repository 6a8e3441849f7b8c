/*
 * Adds a nullable nvarchar(max) SyncErrorMessage column to the EntraIDConfigs table in Up, and
 * drops it in Down to undo the change exactly.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240104182157_EntraID_SyncErrorMessage")]
    public partial class EntraID_SyncErrorMessage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable with no default, existing rows get NULL here, which reads as no
            // recorded error.
            migrationBuilder.AddColumn<string>(
                name: "SyncErrorMessage",
                table: "EntraIDConfigs",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored messages are lost; rerunning Up brings the column back empty.
            migrationBuilder.DropColumn(
                name: "SyncErrorMessage",
                table: "EntraIDConfigs");
        }
    }
}
