/*
 * Creates the PartitionZone link table, which pairs rows of AlarmPartitions with rows of
 * AlarmZones so that each partition can hold many zones and each zone can belong to many
 * partitions.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class JoinTable : Migration
    {
        /// <summary>
        /// Entity Framework Core runs this when the migration is applied.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "PartitionZone",
                columns: table => new
                {
                    AlarmPartitionId = table.Column<int>(type: "int", nullable: false),
                    AlarmZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key on both columns lets each partition–zone pair appear only
                    // once, so inserting a duplicate pair fails.
                    table.PrimaryKey("PK_PartitionZone", x => new { x.AlarmPartitionId, x.AlarmZoneId });
                    // With Restrict, deleting a partition that still has link rows fails, so those
                    // rows must be removed first.
                    table.ForeignKey(
                        name: "FK_PartitionZone_AlarmPartitions_AlarmPartitionId",
                        column: x => x.AlarmPartitionId,
                        principalTable: "AlarmPartitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Zones follow the same rule as partitions.
                    table.ForeignKey(
                        name: "FK_PartitionZone_AlarmZones_AlarmZoneId",
                        column: x => x.AlarmZoneId,
                        principalTable: "AlarmZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
        }
    }
}
