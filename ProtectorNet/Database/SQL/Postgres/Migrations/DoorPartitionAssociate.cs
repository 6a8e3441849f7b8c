/*
 * An Entity Framework Core migration where Up rewrites two stored colour values with raw SQL and
 * then changes the schema, and Down undoes only the schema steps, in reverse order.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230313175542_DoorPartitionAssociate")]
    public partial class DoorPartitionAssociate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Identifiers are double-quoted because PostgreSQL would otherwise fold them to lower
            // case; only exact matches change, so a rerun touches no rows.
            migrationBuilder.Sql("UPDATE \"NotificationStyles\" SET \"Color\" = '#dd3a3a' WHERE \"Color\" = '#e20202'");
            migrationBuilder.Sql("UPDATE \"NotificationStyles\" SET \"Color\" = '#5ace5a' WHERE \"Color\" = '#008106'");

            // Nullable, so existing doors stay valid with no partition.
            migrationBuilder.AddColumn<int>(
                name: "AlarmPartitionId",
                table: "Doors",
                type: "integer",
                nullable: true);

            // Non-nullable needs a default, so every existing code gets 0.
            migrationBuilder.AddColumn<int>(
                name: "Attributes",
                table: "AlarmAccessCodes",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_Doors_AlarmPartitionId",
                table: "Doors",
                column: "AlarmPartitionId");

            // Restrict makes deleting a partition fail while any door still references it.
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
            // The key is dropped before the index and column it uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_AlarmPartitions_AlarmPartitionId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_AlarmPartitionId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "AlarmPartitionId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "Attributes",
                table: "AlarmAccessCodes");
        }
    }
}
