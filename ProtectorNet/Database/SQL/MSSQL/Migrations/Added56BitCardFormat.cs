/*
 * Adds a non-nullable int column to HardwarePanels in Up and drops it in Down, so applying and
 * reverting the change leaves the table as it was before.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class Added56BitCardFormat : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default fills the new column on every existing row, since SQL Server refuses a
            // NOT NULL column without values for rows already present.
            migrationBuilder.AddColumn<int>(
                name: "CardFormat56Bit",
                table: "HardwarePanels",
                type: "int",
                nullable: false,
                defaultValue: 1);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored values, so running Up again resets every panel to 1.
            migrationBuilder.DropColumn(
                name: "CardFormat56Bit",
                table: "HardwarePanels");
        }
    }
}
