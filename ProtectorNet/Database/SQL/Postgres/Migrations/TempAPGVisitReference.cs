/*
 * Empties TempAPGUsers, then gives each row a required VisitId that is indexed and bound to Visits
 * by a foreign key. Down removes these in reverse order but does not bring back the deleted rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250207143713_TempAPGVisitReference")]
    public partial class TempAPGVisitReference : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows are cleared first because each existing row would get VisitId 0. The foreign
            // key added below requires every value to exist in Visits.
            migrationBuilder.Sql("DELETE FROM \"TempAPGUsers\"");
            
            migrationBuilder.AddColumn<int>(
                name: "VisitId",
                table: "TempAPGUsers",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_TempAPGUsers_VisitId",
                table: "TempAPGUsers",
                column: "VisitId");

            // Restrict makes the database refuse to delete a visit while any TempAPGUsers row
            // still points to it.
            migrationBuilder.AddForeignKey(
                name: "FK_TempAPGUsers_Visits_VisitId",
                table: "TempAPGUsers",
                column: "VisitId",
                principalTable: "Visits",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped before the column it depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_TempAPGUsers_Visits_VisitId",
                table: "TempAPGUsers");

            migrationBuilder.DropIndex(
                name: "IX_TempAPGUsers_VisitId",
                table: "TempAPGUsers");

            migrationBuilder.DropColumn(
                name: "VisitId",
                table: "TempAPGUsers");
        }
    }
}
