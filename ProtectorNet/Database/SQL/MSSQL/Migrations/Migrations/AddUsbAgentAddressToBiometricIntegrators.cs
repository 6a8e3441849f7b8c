/*
 * Adds an optional, unbounded text column UsbAgentAddress to the BiometricIntegrators table, and
 * removes it on rollback. EF Core runs Up when migrating forward past this migration's id and Down
 * when reverting below it.
 */
#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20260629120000_AddUsbAgentAddressToBiometricIntegrators")]
    public partial class AddUsbAgentAddressToBiometricIntegrators : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing integrator rows get NULL and no default value is
            // needed.
            migrationBuilder.AddColumn<string>(
                name: "UsbAgentAddress",
                table: "BiometricIntegrators",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored agent addresses, and running Up again does
            // not restore them.
            migrationBuilder.DropColumn(
                name: "UsbAgentAddress",
                table: "BiometricIntegrators");
        }
    }
}
