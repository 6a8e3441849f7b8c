/*
 * Applies an Entity Framework Core schema change to the SQL Server database behind
 * MainDatabaseContext. It swaps three reader indexes on Elevators and Doors for unique filtered
 * ones. It also adds a three-level chain of new tables, panels to partitions to zones, where each
 * level points at its parent through a required foreign key. Tables are created parent first,
 * because each foreign key constraint needs the table it references to exist already. Non-unique
 * indexes on the new foreign key columns are added last.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;




namespace ProtectorNet.Database.SQL.MSSQL.Migrations {
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210708192739_AlarmIntegration")]
    public partial class AlarmIntegration : Migration {
        protected override void Up(MigrationBuilder migrationBuilder) {
            // The three reader indexes are dropped first so their names are free when indexes with
            // the same names are created again at the end.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // Identity "1, 1" means seed 1, step 1: the first panel gets Id 1 and the next gets Id
            // 2. Strings with no maxLength become nvarchar(max). Of those strings, only Fk2Mtype
            // is required.
            migrationBuilder.CreateTable(
                name: "AlarmPanels",
                columns: table => new {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SerialNumber = table.Column<string>(maxLength: 60, nullable: false),
                    SiteId = table.Column<int>(nullable: false),
                    TimeStamp = table.Column<DateTime>(nullable: true),
                    Fk1Ptype = table.Column<int>(nullable: false),
                    Fk2Mtype = table.Column<string>(nullable: false),
                    InPrimary = table.Column<string>(nullable: true),
                    Fk4Index = table.Column<string>(nullable: true),
                    BOptions = table.Column<string>(nullable: true)
                },
                constraints: table => {
                    table.PrimaryKey("PK_AlarmPanels", x => x.Id);
                    // With Restrict, deleting a site that still has panels fails instead of also
                    // deleting the panels.
                    table.ForeignKey(
                        name: "FK_AlarmPanels_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created after AlarmPanels because its AlarmPanelId constraint references that table.
            // ArmedTimeStamp may stay null while TimeStamp is required.
            migrationBuilder.CreateTable(
                name: "AlarmPartitions",
                columns: table => new {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(maxLength: 60, nullable: false),
                    PartitionIndex = table.Column<int>(nullable: false),
                    TimeStamp = table.Column<DateTime>(nullable: false),
                    IsArmed = table.Column<bool>(nullable: false),
                    ArmedTimeStamp = table.Column<DateTime>(nullable: true),
                    AlarmPanelId = table.Column<int>(nullable: false)
                },
                constraints: table => {
                    table.PrimaryKey("PK_AlarmPartitions", x => x.Id);
                    // Every partition must belong to exactly one existing panel. A panel that
                    // still has partitions cannot be deleted.
                    table.ForeignKey(
                        name: "FK_AlarmPartitions_AlarmPanels_AlarmPanelId",
                        column: x => x.AlarmPanelId,
                        principalTable: "AlarmPanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created last of the three, since it depends on AlarmPartitions. ZoneStatus is stored
            // as bigint.
            migrationBuilder.CreateTable(
                name: "AlarmZones",
                columns: table => new {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(maxLength: 60, nullable: false),
                    TimeStamp = table.Column<DateTime>(nullable: false),
                    ZoneStatus = table.Column<long>(nullable: false),
                    StatusTimeStamp = table.Column<DateTime>(nullable: true),
                    AlarmPartitionId = table.Column<int>(nullable: false)
                },
                constraints: table => {
                    table.PrimaryKey("PK_AlarmZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlarmZones_AlarmPartitions_AlarmPartitionId",
                        column: x => x.AlarmPartitionId,
                        principalTable: "AlarmPartitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The filter limits uniqueness to rows that have a reader. Many elevators may have a
            // null ReaderId, but two elevators with ReaderId 5 are rejected.
            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators",
                column: "ReaderId",
                unique: true,
                filter: "[ReaderId] IS NOT NULL");

            // InsideReaderId and OutsideReaderId are checked by separate indexes. A reader can be
            // the inside reader of only one door, but nothing here stops it also being another
            // door's outside reader.
            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors",
                column: "InsideReaderId",
                unique: true,
                filter: "[InsideReaderId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors",
                column: "OutsideReaderId",
                unique: true,
                filter: "[OutsideReaderId] IS NOT NULL");

            // These indexes are not unique, so a site can hold many panels, a panel many
            // partitions and a partition many zones.
            migrationBuilder.CreateIndex(
                name: "IX_AlarmPanels_SiteId",
                table: "AlarmPanels",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmPartitions_AlarmPanelId",
                table: "AlarmPartitions",
                column: "AlarmPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmZones_AlarmPartitionId",
                table: "AlarmZones",
                column: "AlarmPartitionId");
        }
    }
}
