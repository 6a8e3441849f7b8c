/*
 * Up and Down are exact inverses, so reverting returns the panel table to its earlier shape.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20230314193915_AddHttpColumn")]
    public partial class AddHttpColumn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing panel rows need no default and hold NULL
            // after it is added.
            migrationBuilder.AddColumn<bool>(
                name: "IsHttp",
                table: "HardwarePanels",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so applying Up again brings it back
            // holding only NULLs.
            migrationBuilder.DropColumn(
                name: "IsHttp",
                table: "HardwarePanels");
        }
    }
}
