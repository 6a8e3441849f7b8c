using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250328193448_FixedSiteCodeMigration")]
    public partial class FixedSiteCodeMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Change Mapping for Panels where RemapSiteCode0 is Checked (1)
            migrationBuilder.Sql(@"INSERT INTO CardMapping (MappingFlag, NumOfBits, SiteCodeIn, SiteCodeOut, CardNumberIn, CardNumberOut, PanelId, SortOrder)
                                SELECT 1, 0, 0, 60000, 0, 0, Id, 1
                                FROM HardwarePanels
                                WHERE DeletedOn IS NULL AND RemapSiteCode0 = 1");

            // Change Mapping for Panels where IgnoreSiteCode is Checked (1)
            migrationBuilder.Sql(@"INSERT INTO CardMapping (MappingFlag, NumOfBits, SiteCodeIn, SiteCodeOut, CardNumberIn, CardNumberOut, PanelId, SortOrder)
                                SELECT 4, 0, 0, 60000, 0, 0, Id, 1
                                FROM HardwarePanels
                                WHERE DeletedOn IS NULL AND IgnoreSiteCode = 1");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
