/*
 * Up adds a required PrivacyOverride column to EvoSaffireReaderAssignments and Down drops it, so
 * the two must stay mirrored for a revert to restore the table.
 */
#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using ProtectorNet.Db;

    /// <inheritdoc />
    public partial class TrackPrivacyOverride : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being non-nullable, the column needs a value for rows already present; defaultValue
            // true fills them, so existing assignments start enabled.
            migrationBuilder.AddColumn<bool>(
                name: "PrivacyOverride",
                table: "EvoSaffireReaderAssignments",
                type: "boolean",
                nullable: false,
                defaultValue: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Stored per-row values are lost here; reapplying Up resets every row to true.
            migrationBuilder.DropColumn(
                name: "PrivacyOverride",
                table: "EvoSaffireReaderAssignments");
        }
    }
}
