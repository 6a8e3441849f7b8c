/*
 * Lets each administrative activity row point to another row of the same table as its parent. Up
 * adds the column, its index and then the self-referencing key, and Down removes them in reverse
 * order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200905045614_AdministrativeActivity Parent")]
    public partial class AdministrativeActivityParent : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows need no value and a record without a parent
            // stores null.
            migrationBuilder.AddColumn<long>(
                name: "ParentId",
                table: "AdministrativeActivity",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity",
                column: "ParentId");

            // Restrict means deleting a record that other records still name as their parent
            // fails.
            migrationBuilder.AddForeignKey(
                name: "FK_AdministrativeActivity_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity",
                column: "ParentId",
                principalTable: "AdministrativeActivity",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key depends on the column, so it is dropped first.
            migrationBuilder.DropForeignKey(
                name: "FK_AdministrativeActivity_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity");

            migrationBuilder.DropIndex(
                name: "IX_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity");

            // Dropping the column discards all stored parent links.
            migrationBuilder.DropColumn(
                name: "ParentId",
                table: "AdministrativeActivity");
        }
    }
}
