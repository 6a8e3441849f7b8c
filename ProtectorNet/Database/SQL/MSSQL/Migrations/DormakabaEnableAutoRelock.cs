/*
 * An Entity Framework Core migration that adds the AutoRelockEnabled bit column to Doors in Up and
 * drops it in Down, so rolling back restores the prior schema.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250219192440_DormakabaEnableAutoRelock")]
    public partial class DormakabaEnableAutoRelock : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing door rows get NULL and need no default
            // value.
            migrationBuilder.AddColumn<bool>(
                name: "AutoRelockEnabled",
                table: "Doors",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored AutoRelockEnabled values are lost on rollback.
            migrationBuilder.DropColumn(
                name: "AutoRelockEnabled",
                table: "Doors");
        }
    }
}
