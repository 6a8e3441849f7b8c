/*
 * Entity Framework Core migration that moves alarm zones from each referencing a single partition
 * to a many-to-many link through a PartitionZone join table. Up removes the foreign key, then its
 * index, then the column from AlarmZones before creating the join table and its index, and Down
 * rebuilds the old column, index and key in the opposite order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210713142422_JoinTable")]
    public partial class JoinTable : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key must be dropped before its index and column, because SQL Server will not
            // drop a column that a constraint or index still references.
            migrationBuilder.DropForeignKey(
                name: "FK_AlarmZones_AlarmPartitions_AlarmPartitionId",
                table: "AlarmZones");

            migrationBuilder.DropIndex(
                name: "IX_AlarmZones_AlarmPartitionId",
                table: "AlarmZones");

            migrationBuilder.DropColumn(
                name: "AlarmPartitionId",
                table: "AlarmZones");

            // Each row pairs one partition with one zone, so a zone can now belong to several
            // partitions.
            migrationBuilder.CreateTable(
                name: "PartitionZone",
                columns: table => new
                {
                    AlarmPartitionId = table.Column<int>(nullable: false),
                    AlarmZoneId = table.Column<int>(nullable: false)
                },
                constraints: table => ConfigurePartitionZoneConstraints(table));

            // This index speeds lookups and joins that start from a zone.
            migrationBuilder.CreateIndex(
                name: "IX_PartitionZone_AlarmZoneId",
                table: "PartitionZone",
                column: "AlarmZoneId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PartitionZone");

            // The column is non-nullable, so existing zone rows receive 0.
            migrationBuilder.AddColumn<int>(
                name: "AlarmPartitionId",
                table: "AlarmZones",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_AlarmZones_AlarmPartitionId",
                table: "AlarmZones",
                column: "AlarmPartitionId");

            // Restrict blocks deleting a partition while a zone still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_AlarmZones_AlarmPartitions_AlarmPartitionId",
                table: "AlarmZones",
                column: "AlarmPartitionId",
                principalTable: "AlarmPartitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
