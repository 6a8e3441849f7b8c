/*
 * Adds a self-referencing parent link to AdministrativeActivity; Up creates the column, index and
 * foreign key in that order, and Down drops them in reverse.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20200905045614_AdministrativeActivity Parent")]
    public class AdministrativeActivityParent : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing rows stay valid and top-level activities need no parent.
            migrationBuilder.AddColumn<long>(
                name: "ParentId",
                table: "AdministrativeActivity",
                nullable: true);

            // Lets queries that filter on ParentId, such as finding an activity's children, use an
            // index instead of a table scan.
            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity",
                column: "ParentId");

            // Targets the same table's Id; Restrict makes deleting an activity fail while any row
            // still names it as parent.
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
            // Dropped first, since the column cannot be removed while this key still references
            // it.
            migrationBuilder.DropForeignKey(
                name: "FK_AdministrativeActivity_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity");

            migrationBuilder.DropIndex(
                name: "IX_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity");
                
            // Discards every stored parent link.
            migrationBuilder.DropColumn(
                name: "ParentId",
                table: "AdministrativeActivity");
        }
    }
}
