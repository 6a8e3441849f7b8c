/*
 * Reverses the security group schema change through Down alone: it removes the three tables first,
 * then swaps each reader-column index on Elevators and Doors for a fresh one that keeps the same
 * name. MigrationBuilder only queues these operations, and they run in the order written.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Database;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210708183029_SecurityGroups")]
    public partial class SecurityGroups : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Privileges");

            migrationBuilder.DropTable(
                name: "SecurityGroupAdministrator");

            migrationBuilder.DropTable(
                name: "SecurityGroups");

            // An existing index can't be redefined in place, so each one is dropped here and then
            // recreated below under its old name; creating it first would clash with the existing
            // name.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // CreateIndex without IsUnique builds a non-unique index, so several elevator rows may
            // share one ReaderId.
            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors",
                column: "InsideReaderId");

            // Inside and outside readers get separate single-column indexes, so a lookup filtering
            // on either column alone can use one.
            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors",
                column: "OutsideReaderId");
        }
    }
}
