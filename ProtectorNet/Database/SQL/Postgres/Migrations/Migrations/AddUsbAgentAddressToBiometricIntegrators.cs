/*
 * Adds a nullable text column, UsbAgentAddress, to the BiometricIntegrators table in Up and drops
 * it in Down. The attributes tie the migration to MainDatabaseContext and give its ID, which sets
 * its order among the other migrations.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260629120000_AddUsbAgentAddressToBiometricIntegrators")]
    public class AddUsbAgentAddressToBiometricIntegrators : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows get null and no default value is
            // needed.
            migrationBuilder.AddColumn<string>(
                name: "UsbAgentAddress",
                table: "BiometricIntegrators",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored address, so re-applying Up afterwards
            // leaves the column empty.
            migrationBuilder.DropColumn(
                name: "UsbAgentAddress",
                table: "BiometricIntegrators");
        }
    }
}
