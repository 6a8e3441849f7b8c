/*
 * Adds a two-column index on StoredNotifications when applied and drops it on rollback; Down finds
 * the index by the same name that Up gives it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250716183705_AddStoredNotIndex")]
    public partial class AddStoredNotIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // UtcTime comes first, so lookups on UtcTime alone or on both columns can use the
            // index, while lookups on PartitionId alone gain little.
            migrationBuilder.CreateIndex(
                     name: "IX_StoredNotifications_UtcTime_PartitionId",
                     table: "StoredNotifications",
                     columns: new[] { "UtcTime", "PartitionId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The name must stay identical to Up's, or rollback fails because the index is not
            // found.
            migrationBuilder.DropIndex(
                name: "IX_StoredNotifications_UtcTime_PartitionId",
                table: "StoredNotifications");
        }
    }
}
