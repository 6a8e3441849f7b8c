/*
 * Entity Framework Core migration that links AdministrativeActivity rows to Partitions through an
 * optional PartitionId column. Up adds the column, its index and its foreign key; Down removes
 * them in reverse order.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200905235546_AdministrativeActivity PartitionId")]
    public partial class AdministrativeActivityPartitionId : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows stay valid with no partition until one is set.
            migrationBuilder.AddColumn<int>(
                name: "PartitionId",
                table: "AdministrativeActivity",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_PartitionId",
                table: "AdministrativeActivity",
                column: "PartitionId");

            // Restrict makes deleting a Partition fail while any AdministrativeActivity row still
            // refers to it.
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
            // The foreign key and index go first, since SQL Server refuses to drop a column they
            // still depend on.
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
