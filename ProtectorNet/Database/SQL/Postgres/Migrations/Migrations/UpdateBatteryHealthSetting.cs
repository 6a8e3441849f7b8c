/*
 * Runs one raw SQL statement that overwrites a single stored health setting row with new warning
 * and critical values, actions and frequencies.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260410133314_UpdateBatteryHealthSetting")]
    public partial class UpdateBatteryHealthSetting : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Quoted identifiers keep PostgreSQL from lowercasing the mixed-case names; if no row
            // has Id 11, nothing changes and the migration still succeeds.
            migrationBuilder.Sql(@"UPDATE ""HealthSettings"" SET ""WarningActions"" = 7, ""WarningValue"" = 30, ""CriticalActions"" = 7, ""CriticalValue"" = 20, ""CriticalFrequency"" = 24, ""WarningFrequency"" = 72 WHERE ""Id"" = 11");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
