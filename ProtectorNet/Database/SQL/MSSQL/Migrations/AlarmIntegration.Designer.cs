using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210708192739_AlarmIntegration")]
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

            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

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
