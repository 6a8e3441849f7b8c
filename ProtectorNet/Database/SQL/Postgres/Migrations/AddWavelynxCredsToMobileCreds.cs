/*
 * Entity Framework Core applies this migration to the database of MainDatabaseContext, running Up
 * when migrating forward and Down when reverting, with the Migration attribute's identifier
 * setting its place in order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250721180155_AddWavelynxCredsToMobileCreds")]
    public partial class AddWavelynxCredsToMobileCreds : Migration
    {
        /// <summary>
        /// Both columns are nullable, so existing rows simply receive null and no default value is
        /// needed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "WaveBLECredentialPayLoad",
                table: "MobileCredentials",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WaveBLEDeviceId",
                table: "MobileCredentials",
                type: "text",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards any values stored in them, so rolling back is not
        /// lossless.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "WaveBLECredentialPayLoad",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "WaveBLEDeviceId",
                table: "MobileCredentials");
        }
    }
}
