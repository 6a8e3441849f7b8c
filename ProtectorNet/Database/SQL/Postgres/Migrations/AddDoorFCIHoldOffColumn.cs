/*
 * Reversible schema step bound to MainDatabaseContext: Up adds three columns and Down drops
 * exactly those three, so either direction leaves the schema matching the other.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

/// <inheritdoc />
[DbContext(typeof(MainDatabaseContext))]
[Migration("20240517134849_AddDoorFCIHoldOffColumn")]
public partial class AddDoorFCIHoldOffColumn : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The false default fills existing rows, so the NOT NULL constraint holds on tables that
        // already have data.
        migrationBuilder.AddColumn<bool>(
            name: "Virtual",
            table: "PanelRelayConfigurations",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<bool>(
            name: "Virtual",
            table: "PanelInputConfigurations",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        // A C# byte is stored as smallint because PostgreSQL has no one-byte integer type;
        // existing doors get null.
        migrationBuilder.AddColumn<byte>(
            name: "FirstCardInHoldOff",
            table: "Doors",
            type: "smallint",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping discards stored values; re-applying Up restores false and null, not the earlier
        // data.
        migrationBuilder.DropColumn(
            name: "Virtual",
            table: "PanelRelayConfigurations");

        migrationBuilder.DropColumn(
            name: "Virtual",
            table: "PanelInputConfigurations");

        migrationBuilder.DropColumn(
            name: "FirstCardInHoldOff",
            table: "Doors");
    }
}
