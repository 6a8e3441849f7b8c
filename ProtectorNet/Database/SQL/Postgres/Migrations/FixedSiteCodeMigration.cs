/*
 * Runs two raw SQL INSERT ... SELECT statements in order, each copying one CardMapping row per
 * matching HardwarePanels row, with the panel's Id stored as PanelId.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250407185314_FixedSiteCodeMigration")]
    public partial class FixedSiteCodeMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each non-deleted panel with RemapSiteCode0 set gets a row with MappingFlag 1,
            // SiteCodeIn 0, SiteCodeOut 60000 and SortOrder 1. Passing false keeps this statement
            // inside the migration transaction.
            migrationBuilder.Sql(@"INSERT INTO ""CardMapping"" (""MappingFlag"", ""NumOfBits"", ""SiteCodeIn"", ""SiteCodeOut"", ""CardNumberIn"", ""CardNumberOut"", ""PanelId"", ""SortOrder"")
                SELECT 1, 0, 0, 60000, 0, 0, ""Id"", 1 FROM ""HardwarePanels"" WHERE ""DeletedOn"" IS NULL AND ""RemapSiteCode0"" = true", false);

            // This insert has the same shape but uses MappingFlag 4. A panel with both flags set
            // gets two rows, both with SortOrder 1.
            migrationBuilder.Sql(@"INSERT INTO ""CardMapping"" (""MappingFlag"", ""NumOfBits"", ""SiteCodeIn"", ""SiteCodeOut"", ""CardNumberIn"", ""CardNumberOut"", ""PanelId"", ""SortOrder"")
                SELECT 4, 0, 0, 60000, 0, 0, ""Id"", 1 FROM ""HardwarePanels"" WHERE ""DeletedOn"" IS NULL AND ""IgnoreSiteCode"" = true", false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
