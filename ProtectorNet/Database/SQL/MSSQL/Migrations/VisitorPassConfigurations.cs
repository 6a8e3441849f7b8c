/*
 * Adds a nullable real VisitorPassMaxDuration column to MobileCredentials and a nullable bit
 * DisableVisitorPass column to Doors through raw SQL, each guarded so a database that already has
 * the column is left unchanged; rollback drops both.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20241016145552_VisitorPassConfigurations")]
    public partial class VisitorPassConfigurations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // COL_LENGTH returns NULL when the column is absent, so ALTER runs only then; nullable
            // means existing rows need no default.
            migrationBuilder.Sql(@"
                IF COL_LENGTH('MobileCredentials', 'VisitorPassMaxDuration') IS NULL
                BEGIN
                    ALTER TABLE MobileCredentials ADD VisitorPassMaxDuration real NULL
                END
            ");

            migrationBuilder.Sql(@"
                IF COL_LENGTH('Doors', 'DisableVisitorPass') IS NULL
                BEGIN
                    ALTER TABLE Doors ADD DisableVisitorPass bit NULL
                END
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Unguarded, unlike Up, so rollback expects both columns to exist.
            migrationBuilder.DropColumn(name: "VisitorPassMaxDuration", table: "MobileCredentials");

            migrationBuilder.DropColumn(name: "DisableVisitorPass", table: "Doors");

        }
    }
}
