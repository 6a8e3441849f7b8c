/*
 * Adds and removes the Cloud column on EntraIDConfigs as an EF Core migration that the
 * MainDatabaseContext attributes tie to that context, with Down exactly reversing Up.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <summary>
    /// Adicionar campo Cloud em EntraIDConfigs
    /// </summary>
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20261115021850_EntraIDCloud")]
    public partial class EntraIDCloud : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The zero default fills existing rows, so adding a non-nullable column to a populated
            // table succeeds.
            migrationBuilder.AddColumn<int>(
                name: "Cloud",
                table: "EntraIDConfigs",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored Cloud values, and running Up again resets every
            // row to 0.
            migrationBuilder.DropColumn(
                name: "Cloud",
                table: "EntraIDConfigs");
        }
    }
}
