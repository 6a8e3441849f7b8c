/*
 * Schema change that swaps the readers' yes/no encrypted-only column for a non-null tinyint
 * encryption code on both Sites and Readers, with Down reversing it. Old values are dropped rather
 * than converted, so every existing row starts at code 0.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20241112155201_OSDPEncryptionChanges")]
    public partial class OSDPEncryptionChanges : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
            name: "OSDPEncryptedDataOnly",
            table: "Readers");

			// The default of 0 fills rows that already exist, which the non-null constraint
			// requires.
			migrationBuilder.AddColumn<byte>(
			  name: "OSDPEncryptionCode",
			  table: "Sites",
			  type: "tinyint",
			  nullable: false,
			  defaultValue: (byte)0);

			migrationBuilder.AddColumn<byte>(
				name: "OSDPEncryptionCode",
				table: "Readers",
				type: "tinyint",
				nullable: false,
				defaultValue: (byte)0);

		}


		protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Revert the change in the Down method
            migrationBuilder.DropColumn(
				name: "OSDPEncryptionCode",
				table: "Sites");

			migrationBuilder.DropColumn(
				name: "OSDPEncryptionCode",
				table: "Readers");

			// The restored column is set to false on every reader, whatever code it held.
			migrationBuilder.AddColumn<bool>(
                  name: "OSDPEncryptedDataOnly",
                  table: "Readers",
                  type: "bit",
                  nullable: false,
                  defaultValue: false);

		}
    }
}
