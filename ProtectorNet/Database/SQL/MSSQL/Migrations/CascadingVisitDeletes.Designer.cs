using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240227211723_CascadingVisitDeletes")]
    partial class CascadingVisitDeletes
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_VisitHosts_Visits_VisitId",
                table: "VisitHosts");

            migrationBuilder.DropForeignKey(
                name: "FK_VisitPurposes_Visits_VisitId",
                table: "VisitPurposes");

            migrationBuilder.AddForeignKey(
                name: "FK_VisitHosts_Visits_VisitId",
                table: "VisitHosts",
                column: "VisitId",
                principalTable: "Visits",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_VisitPurposes_Visits_VisitId",
                table: "VisitPurposes",
                column: "VisitId",
                principalTable: "Visits",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_VisitHosts_Visits_VisitId",
                table: "VisitHosts");

            migrationBuilder.DropForeignKey(
                name: "FK_VisitPurposes_Visits_VisitId",
                table: "VisitPurposes");

            migrationBuilder.AddForeignKey(
                name: "FK_VisitHosts_Visits_VisitId",
                table: "VisitHosts",
                column: "VisitId",
                principalTable: "Visits",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_VisitPurposes_Visits_VisitId",
                table: "VisitPurposes",
                column: "VisitId",
                principalTable: "Visits",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }
    }
}
