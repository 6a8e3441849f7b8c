/*
 * Moves the SQL Server schema for the MainDatabaseContext model forward or back one step for
 * authentication data. Up renames three Administrators columns and adds nullable columns to
 * Customers, Credentials and Administrators. It then creates the AdministratorAuthenticators table
 * and links each administrator to at most one row of it. Down undoes these steps in reverse
 * dependency order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220818192317_AuthChanges")]
    public partial class AuthChanges : Migration
    {
        /// <summary>
        /// Existing column values survive the renames, so a row's LastNotifiedAboutExpiry value is
        /// read afterwards as its InviteExpiry; renaming does not change a column's type.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "LastNotifiedAboutLDAPConflict",
                table: "Administrators",
                newName: "LastUpdated");

            migrationBuilder.RenameColumn(
                name: "LastNotifiedAboutExpiry",
                table: "Administrators",
                newName: "InviteExpiry");

            migrationBuilder.RenameColumn(
                name: "FFR",
                table: "Administrators",
                newName: "PasswordNeverExpires");

            // Every column added to an existing table is nullable, so rows already present get
            // NULL and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "AUKey",
                table: "Customers",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ExpiresOn",
                table: "Credentials",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LastUpdated",
                table: "Credentials",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "OAuthProvider",
                table: "Credentials",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "TOTPHash",
                table: "Credentials",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "TOTPLastTimestep",
                table: "Credentials",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AuthenticatorId",
                table: "Administrators",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "InviteKey",
                table: "Administrators",
                type: "nvarchar(max)",
                nullable: true);

            // The table is new and holds no rows, so non-nullable columns such as ExpiresOn and
            // RollingInteger need no default here.
            migrationBuilder.CreateTable(
                name: "AdministratorAuthenticators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Salt = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    Hash = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    RollingInteger = table.Column<long>(type: "bigint", nullable: false),
                    SSOAuthenticator = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    AdministratorId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Administratorid1 = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Only Id is constrained here; AdministratorId and Administratorid1 get no key
                    // or index in this migration.
                    table.PrimaryKey("PK_AdministratorAuthenticators", x => x.Id);
                });

            // The filter leaves NULL out of the uniqueness check, so any number of administrators
            // may have no authenticator. A non-null AuthenticatorId may appear on only one
            // administrator, which keeps the link one-to-one.
            migrationBuilder.CreateIndex(
                name: "IX_Administrators_AuthenticatorId",
                table: "Administrators",
                column: "AuthenticatorId",
                unique: true,
                filter: "[AuthenticatorId] IS NOT NULL");

            // This must run after the AuthenticatorId column is added and the
            // AdministratorAuthenticators table is created, because it references both. With
            // Restrict, deleting an authenticator row fails while an administrator still points at
            // it.
            migrationBuilder.AddForeignKey(
                name: "FK_Administrators_AdministratorAuthenticators_AuthenticatorId",
                table: "Administrators",
                column: "AuthenticatorId",
                principalTable: "AdministratorAuthenticators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first because it references AdministratorAuthenticators.
            // Dropping that table while the key still exists would fail.
            migrationBuilder.DropForeignKey(
                name: "FK_Administrators_AdministratorAuthenticators_AuthenticatorId",
                table: "Administrators");

            migrationBuilder.DropTable(
                name: "AdministratorAuthenticators");

            // The index depends on AuthenticatorId, so it must be dropped before that column is
            // dropped further down.
            migrationBuilder.DropIndex(
                name: "IX_Administrators_AuthenticatorId",
                table: "Administrators");

            // Dropping a column discards its values, so data written to AUKey, the TOTP fields,
            // InviteKey and the other added columns is lost on rollback.
            migrationBuilder.DropColumn(
                name: "AUKey",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "ExpiresOn",
                table: "Credentials");

            migrationBuilder.DropColumn(
                name: "LastUpdated",
                table: "Credentials");

            migrationBuilder.DropColumn(
                name: "OAuthProvider",
                table: "Credentials");

            migrationBuilder.DropColumn(
                name: "TOTPHash",
                table: "Credentials");

            migrationBuilder.DropColumn(
                name: "TOTPLastTimestep",
                table: "Credentials");

            migrationBuilder.DropColumn(
                name: "AuthenticatorId",
                table: "Administrators");

            migrationBuilder.DropColumn(
                name: "InviteKey",
                table: "Administrators");

            // Each rename reverses one from Up, and the values move back under the old names. The
            // rename of LastUpdated affects only Administrators; the Credentials.LastUpdated
            // column was dropped above.
            migrationBuilder.RenameColumn(
                name: "PasswordNeverExpires",
                table: "Administrators",
                newName: "FFR");

            migrationBuilder.RenameColumn(
                name: "LastUpdated",
                table: "Administrators",
                newName: "LastNotifiedAboutLDAPConflict");

            migrationBuilder.RenameColumn(
                name: "InviteExpiry",
                table: "Administrators",
                newName: "LastNotifiedAboutExpiry");
        }
    }
}
