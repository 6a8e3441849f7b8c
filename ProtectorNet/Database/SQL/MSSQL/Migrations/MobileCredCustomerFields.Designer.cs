using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
namespace ProtectorNet.Database.SQL.MSSQL.Migrations {
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210331174719_MobileCredCustomerFields")]
    public partial class MobileCredCustomerFields : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<byte[]>(
                name: "MCKey",
                table: "Customers",
                nullable: true);
            migrationBuilder.AddColumn<string>(
                name: "WebAddress",
                table: "Customers",
                nullable: true);
            migrationBuilder.CreateIndex(
                name: "IX_VisitorAccessLink_ReaderId",
                table: "VisitorAccessLink",
                column: "ReaderId");
            migrationBuilder.AddForeignKey(
                name: "FK_VisitorAccessLink_Readers_ReaderId",
                table: "VisitorAccessLink",
                column: "ReaderId",
                principalTable: "Readers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_VisitorAccessLink_Readers_ReaderId",
                table: "VisitorAccessLink");

            migrationBuilder.DropIndex(
                name: "IX_VisitorAccessLink_ReaderId",
                table: "VisitorAccessLink");

            migrationBuilder.DropColumn(
                name: "MCKey",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "WebAddress",
                table: "Customers");
        }
    }
}
