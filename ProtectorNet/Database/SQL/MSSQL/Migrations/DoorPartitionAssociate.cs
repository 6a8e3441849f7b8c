/*
 * Adds an optional link from each door row to an alarm partition in SQL Server and removes it
 * again on rollback. Up creates the column, then an index on it, then the foreign key, while Down
 * undoes these steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230207155749_DoorPartitionAssociate")]
    public partial class DoorPartitionAssociate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing door rows stay valid without a default value and start with no
            // partition.
            migrationBuilder.AddColumn<int>(
                name: "AlarmPartitionId",
                table: "Doors",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Doors_AlarmPartitionId",
                table: "Doors",
                column: "AlarmPartitionId");

            // Restrict makes deleting a partition fail while any door still refers to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Doors_AlarmPartitions_AlarmPartitionId",
                table: "Doors",
                column: "AlarmPartitionId",
                principalTable: "AlarmPartitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped first because it depends on the column removed below.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_AlarmPartitions_AlarmPartitionId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_AlarmPartitionId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "AlarmPartitionId",
                table: "Doors");
        }
    }
}
