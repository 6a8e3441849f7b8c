/*
 * Entity Framework Core runs Up to add the non-nullable MergeAPGConflicts column to Partitions and
 * Down to drop it, so the schema can move forward or back by this one step.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    public partial class AddMergeAPGFlagToPartitions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills rows already in Partitions, which lets the column be NOT
            // NULL without failing on existing data.
            migrationBuilder.AddColumn<bool>(
                name: "MergeAPGConflicts",
                table: "Partitions",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored value, so rolling back and reapplying
            // resets all partitions to false.
            migrationBuilder.DropColumn(
                name: "MergeAPGConflicts",
                table: "Partitions");
        }
    }
}
