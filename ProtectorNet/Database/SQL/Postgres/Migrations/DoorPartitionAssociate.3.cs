/*
 * Schema migration for the Postgres main database context. Up rewrites two notification style
 * colors by exact match, optionally links each door to an alarm partition through an indexed
 * foreign key, and adds an integer Attributes column to alarm access codes. Down removes those
 * schema changes in reverse dependency order.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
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
            // Only rows whose Color equals the old value exactly, including letter case, are
            // changed; all other colors stay as they are.
            migrationBuilder.Sql("UPDATE \"NotificationStyles\" SET \"Color\" = '#dd3a3a' WHERE \"Color\" = '#e20202'");
            migrationBuilder.Sql("UPDATE \"NotificationStyles\" SET \"Color\" = '#5ace5a' WHERE \"Color\" = '#008106'");
            
            // Nullable, so existing door rows stay valid with no partition set.
            migrationBuilder.AddColumn<int>(
                name: "AlarmPartitionId",
                table: "Doors",
                type: "integer",
                nullable: true);
            
            // The default of 0 fills existing rows, which a non-null column requires.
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

            // Restrict makes deleting an alarm partition fail while any door still references it.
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
            // The foreign key is dropped before the column it uses.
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
