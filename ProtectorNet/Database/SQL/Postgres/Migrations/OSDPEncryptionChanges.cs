/*
 * Replaces the Readers boolean encryption flag with a non-null smallint code column on both Sites
 * and Readers, and Down reverses it; neither direction copies values across, so existing rows take
 * the column defaults.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20241112160505_OSDPEncryptionChanges")]
    /// <inheritdoc />
    public partial class OSDPEncryptionChanges : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the flag first discards every reader's stored value, and nothing maps it
            // onto the new code.
            migrationBuilder.DropColumn(
                name: "OSDPEncryptedDataOnly",
                table: "Readers");

            // The byte property is stored as smallint because PostgreSQL has no one-byte integer
            // type; existing sites get 0.
            migrationBuilder.AddColumn<byte>(
                name: "OSDPEncryptionCode",
                table: "Sites",
                type: "smallint",
                nullable: false,
                defaultValue: (byte)0);

            // Existing readers likewise start at code 0.
            migrationBuilder.AddColumn<byte>(
                name: "OSDPEncryptionCode",
                table: "Readers",
                type: "smallint",
                nullable: false,
                defaultValue: (byte)0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "OSDPEncryptionCode",
                table: "Sites");

            migrationBuilder.DropColumn(
                name: "OSDPEncryptionCode",
                table: "Readers");

            // The restored flag is false for every reader, whatever code it held.
            migrationBuilder.AddColumn<bool>(
                name: "OSDPEncryptedDataOnly",
                table: "Readers",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}
