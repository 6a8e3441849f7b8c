/*
 * An Entity Framework Core migration whose Up adds two nullable nvarchar(max) columns to
 * MobileCredentials and whose Down drops the same two columns, so rolling back returns the table
 * to its earlier shape.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class AddWavelynxCredsToMobileCreds : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable and has no default, existing rows get NULL and the
            // change needs no data backfill.
            migrationBuilder.AddColumn<string>(
                name: "WaveBLECredentialPayLoad",
                table: "MobileCredentials",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WaveBLEDeviceId",
                table: "MobileCredentials",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards whatever values were stored in them, so the rollback
            // cannot be undone without losing data.
            migrationBuilder.DropColumn(
                name: "WaveBLECredentialPayLoad",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "WaveBLEDeviceId",
                table: "MobileCredentials");
        }
    }
}
