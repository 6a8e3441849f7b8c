/*
 * Applies new threshold, action and frequency values to a single HealthSettings row through raw
 * SQL when the migration runs.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260409205442_UpdateBatteryHealthSetting")]
    public partial class UpdateBatteryHealthSetting : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the row with Id 11 changes; if that row is missing, the UPDATE affects nothing
            // and the migration still succeeds.
            migrationBuilder.Sql("UPDATE HealthSettings SET WarningActions = 7, WarningValue = 30, CriticalActions = 7, CriticalValue = 20, CriticalFrequency = 24, WarningFrequency = 72 WHERE Id = 11;");
        }

        /// <summary>
        /// Up keeps no record of the previous values, so nothing here can restore them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
