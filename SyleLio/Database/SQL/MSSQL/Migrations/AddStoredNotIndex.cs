/*
 * A migration adds a two-column index to the StoredNotifications table when applied and drops it
 * by the same name when reverted; the table and its data stay as they are.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(Db.MainDatabaseContext))]
    [Migration("20250716183537_AddStoredNotIndex")]
    public partial class AddStoredNotIndex : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The index is non-unique, and its keys are ordered UtcTime first, so a query needs a
            // UtcTime condition to seek on it.
            migrationBuilder.CreateIndex(
                name: "IX_StoredNotifications_UtcTime_PartitionId",
                table: "StoredNotifications",
                columns: new[] { "UtcTime", "PartitionId" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is found by name alone, so this name must stay identical to the one Up
            // creates.
            migrationBuilder.DropIndex(
                name: "IX_StoredNotifications_UtcTime_PartitionId",
                table: "StoredNotifications");
        }
    }
}
