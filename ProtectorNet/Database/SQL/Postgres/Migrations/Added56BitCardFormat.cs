/*
 * Schema change applied by EF Core's migration runner, which calls Up when moving forward and Down
 * when rolling back. The two methods must stay exact inverses so the column exists only while this
 * migration is applied.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    public partial class Added56BitCardFormat : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default value fills the new non-null column on existing rows, so the column can
            // be added to a table that already has data.
            migrationBuilder.AddColumn<int>(
                name: "CardFormat56Bit",
                table: "HardwarePanels",
                type: "integer",
                nullable: false,
                defaultValue: 1);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored values are lost here, so reapplying Up resets every row to 1.
            migrationBuilder.DropColumn(
                name: "CardFormat56Bit",
                table: "HardwarePanels");
        }
    }
}
