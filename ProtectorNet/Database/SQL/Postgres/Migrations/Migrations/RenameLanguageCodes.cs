/*
 * Rewrites the Language column of three tables from old language codes to new ones with one
 * exact-match UPDATE per code and table. Down applies the reverse mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260625120000_RenameLanguageCodes")]
    public partial class RenameLanguageCodes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var tables = new[] { "Administrators", "MobileCredentials", "ServiceAccountRequests" };
            // The double quotes around the table and column names stop PostgreSQL from folding
            // them to lowercase, so they must match the mixed-case names exactly.
            foreach (var table in tables)
            {
                // Each UPDATE touches only rows holding exactly the old code. Other values and
                // nulls are left as they are, so an immediate rerun changes nothing.
                migrationBuilder.Sql($"UPDATE \"{table}\" SET \"Language\" = 'zh-CN' WHERE \"Language\" = 'cmn-CMN'");
                migrationBuilder.Sql($"UPDATE \"{table}\" SET \"Language\" = 'zh-HK' WHERE \"Language\" = 'yue-YUE'");
                migrationBuilder.Sql($"UPDATE \"{table}\" SET \"Language\" = 'ar' WHERE \"Language\" = 'ar-AR'");
            }
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            var tables = new[] { "Administrators", "MobileCredentials", "ServiceAccountRequests" };
            foreach (var table in tables)
            {
                // Mirrors Up with the codes swapped. For example, a row holding 'zh-HK' goes back
                // to 'yue-YUE'.
                migrationBuilder.Sql($"UPDATE \"{table}\" SET \"Language\" = 'cmn-CMN' WHERE \"Language\" = 'zh-CN'");
                migrationBuilder.Sql($"UPDATE \"{table}\" SET \"Language\" = 'yue-YUE' WHERE \"Language\" = 'zh-HK'");
                migrationBuilder.Sql($"UPDATE \"{table}\" SET \"Language\" = 'ar-AR' WHERE \"Language\" = 'ar'");
            }
        }
    }
}
