/*
 * Up and Down are inverses, tied to MainDatabaseContext by the DbContext attribute and ordered by
 * the migration id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20261115021959_EntraIDCloud")]
    public partial class EntraIDCloud : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 fills rows already present, so the non-null rule holds without a
            // separate data step.
            migrationBuilder.AddColumn<int>(
                name: "Cloud",
                table: "EntraIDConfigs",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Stored values are lost; running Up again gives every row 0, not its earlier value.
            migrationBuilder.DropColumn(
                name: "Cloud",
                table: "EntraIDConfigs");
        }
    }
}
