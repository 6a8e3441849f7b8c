/*
 * Reverses a Postgres schema migration by removing three security tables, then rebuilding three
 * reader-column indexes on Elevators and Doors under their same names.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class SecurityGroups : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Privileges");

            migrationBuilder.DropTable(
                name: "SecurityGroupAdministrator");

            // SecurityGroups goes last; if either earlier table refers to it by foreign key, that
            // order lets each drop succeed.
            migrationBuilder.DropTable(
                name: "SecurityGroups");

            // Each index is dropped before being created again because the new one reuses its
            // name, so creating first would clash.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // With no unique flag, CreateIndex builds a plain non-unique index, so rows may share
            // a reader id afterwards.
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
