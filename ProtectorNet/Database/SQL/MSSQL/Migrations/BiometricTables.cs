/*
 * Down undoes the migration in dependency order, removing each reference before the table or
 * column it points at.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class BiometricTables : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This must run first, because SQL Server refuses to drop BiometricIntegrators while a
            // Readers foreign key still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Readers_BiometricIntegrators_BiometricIntegratorId",
                table: "Readers");

            migrationBuilder.DropTable(
                name: "BiometricDevices");

            migrationBuilder.DropTable(
                name: "BiometricIntegrators");

            // SQL Server cannot drop a column that an index still covers, so the index goes before
            // the column.
            migrationBuilder.DropIndex(
                name: "IX_Readers_BiometricIntegratorId",
                table: "Readers");

            migrationBuilder.DropColumn(
                name: "BiometricIntegratorId",
                table: "Readers");
        }
    }
}
