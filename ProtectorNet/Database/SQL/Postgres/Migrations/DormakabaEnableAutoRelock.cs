/*
 * Up adds a nullable boolean AutoRelockEnabled column to Doors and Down drops it, with Entity
 * Framework Core running one or the other by migration direction.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;
#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20250226155556_DormakabaEnableAutoRelock")]
public partial class DormakabaEnableAutoRelock : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Because the column is nullable, existing rows need no default and hold null until set.
        migrationBuilder.AddColumn<bool>(
            name: "AutoRelockEnabled",
            table: "Doors",
            type: "boolean",
            nullable: true);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards any values stored in it.
        migrationBuilder.DropColumn(
            name: "AutoRelockEnabled",
            table: "Doors");
    }
}
