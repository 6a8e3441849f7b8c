using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240227214224_RemoveAdminFromVisitHost")]
    public partial class RemoveAdminFromVisitHost : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_VisitHosts_Administrators_AdministratorId",
                table: "VisitHosts");

            migrationBuilder.DropIndex(
                name: "IX_VisitHosts_AdministratorId",
                table: "VisitHosts");

            migrationBuilder.DropColumn(
                name: "AdministratorId",
                table: "VisitHosts");

            migrationBuilder.AlterColumn<int>(
                name: "UserId",
                table: "VisitHosts",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<int>(
                name: "UserId",
                table: "VisitHosts",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            migrationBuilder.AddColumn<int>(
                name: "AdministratorId",
                table: "VisitHosts",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_VisitHosts_AdministratorId",
                table: "VisitHosts",
                column: "AdministratorId");

            migrationBuilder.AddForeignKey(
                name: "FK_VisitHosts_Administrators_AdministratorId",
                table: "VisitHosts",
                column: "AdministratorId",
                principalTable: "Administrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
