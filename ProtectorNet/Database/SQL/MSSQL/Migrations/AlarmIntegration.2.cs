/*
 * Reverts the AlarmIntegration schema: Down removes the AlarmZones, AlarmPartitions and
 * AlarmPanels tables, then rebuilds three reader indexes on Elevators and Doors under the same
 * names and columns.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class AlarmIntegration : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AlarmZones");

            migrationBuilder.DropTable(
                name: "AlarmPartitions");

            migrationBuilder.DropTable(
                name: "AlarmPanels");

            // Each index is dropped before being created again under the same name, so the drop
            // must come first or the create would clash with the existing index.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // No IsUnique or filter is given, so these come back as plain non-unique single-column
            // indexes.
            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors",
                column: "InsideReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors",
                column: "OutsideReaderId");
        }
    }
}
