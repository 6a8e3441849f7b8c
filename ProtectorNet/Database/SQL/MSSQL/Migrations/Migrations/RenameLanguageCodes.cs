/*
 * Rewrites the Language column in three tables from one set of codes to another when applied, and
 * maps each code back when rolled back, using three separate UPDATE statements per table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260625120000_RenameLanguageCodes")]
    public partial class RenameLanguageCodes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Table names are placed into the SQL inside brackets, and this list must match the
            // one in Down so that rollback touches the same tables.
            foreach (var table in new[] { "Administrators", "MobileCredentials", "ServiceAccountRequests" })
            {
                // Each statement matches only the exact old code, so rows holding any other value
                // are left as they are.
                migrationBuilder.Sql($"UPDATE [{table}] SET Language = 'zh-CN' WHERE Language = 'cmn-CMN'");
                migrationBuilder.Sql($"UPDATE [{table}] SET Language = 'zh-HK' WHERE Language = 'yue-YUE'");
                migrationBuilder.Sql($"UPDATE [{table}] SET Language = 'ar' WHERE Language = 'ar-AR'");
            }
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            foreach (var table in new[] { "Administrators", "MobileCredentials", "ServiceAccountRequests" })
            {
                migrationBuilder.Sql($"UPDATE [{table}] SET Language = 'cmn-CMN' WHERE Language = 'zh-CN'");
                migrationBuilder.Sql($"UPDATE [{table}] SET Language = 'yue-YUE' WHERE Language = 'zh-HK'");
                // On rollback every row holding 'ar' becomes 'ar-AR', including rows that already
                // held 'ar' before Up ran.
                migrationBuilder.Sql($"UPDATE [{table}] SET Language = 'ar-AR' WHERE Language = 'ar'");
            }
        }
    }
}
