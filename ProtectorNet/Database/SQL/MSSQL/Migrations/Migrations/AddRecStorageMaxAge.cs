/*
 * Adds a required bigint MaxAge column to RecordingStorage on upgrade and drops it on rollback,
 * bound to MainDatabaseContext by the attributes.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260420141120_AddRecStorageMaxAge")]
    public partial class AddRecStorageMaxAge : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 0 because the column is non-nullable, and adding it to a populated
            // table needs a default.
            migrationBuilder.AddColumn<long>(
                name: "MaxAge",
                table: "RecordingStorage",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored MaxAge values, so rolling back and re-applying
            // resets every row to 0.
            migrationBuilder.DropColumn(
                name: "MaxAge",
                table: "RecordingStorage");
        }
    }
}
