using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250204163013_TempAPGVisitReference")]
    public partial class TempAPGVisitReference : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("DELETE FROM TempAPGUsers");

            migrationBuilder.AddColumn<int>(
                name: "VisitId",
                table: "TempAPGUsers",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_TempAPGUsers_VisitId",
                table: "TempAPGUsers",
                column: "VisitId");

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
