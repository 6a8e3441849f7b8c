/*
 * Adds a nullable partition reference to administrative activity rows in Up, and Down removes it
 * again in the reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200905235546_AdministrativeActivity PartitionId")]
    public partial class AdministrativeActivityPartitionId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing rows need no value and keep NULL, meaning no partition.
            migrationBuilder.AddColumn<int>(
                name: "PartitionId",
                table: "AdministrativeActivity",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_PartitionId",
                table: "AdministrativeActivity",
                column: "PartitionId");

            // With Restrict, deleting a partition fails while any activity row still points at it.
            // NULL values are never checked against Partitions.
            migrationBuilder.AddForeignKey(
                name: "FK_AdministrativeActivity_Partitions_PartitionId",
                table: "AdministrativeActivity",
                column: "PartitionId",
                principalTable: "Partitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first, because dropping the column while the constraint still
            // references it would fail.
            migrationBuilder.DropForeignKey(
                name: "FK_AdministrativeActivity_Partitions_PartitionId",
                table: "AdministrativeActivity");

            migrationBuilder.DropIndex(
                name: "IX_AdministrativeActivity_PartitionId",
                table: "AdministrativeActivity");

            migrationBuilder.DropColumn(
                name: "PartitionId",
                table: "AdministrativeActivity");
        }
    }
}
