/*
 * Changes the database schema in one direction and back. Up renames a SIP host column to
 * Transport, adds an optional external address to the SIP service and a required primary SIP id to
 * intercom integrations, and creates two link tables joining intercoms to doors and to elevators.
 * Each link row carries a DTMF code and an unlock delay. Down undoes these steps, dropping the
 * link tables and added columns and restoring the original column name.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250517210325_IntercomAssociations")]
    public partial class IntercomAssociations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename keeps every existing value, so whatever each host held under Name is now
            // read as its Transport.
            migrationBuilder.RenameColumn(
                name: "Name",
                table: "SIPHost",
                newName: "Transport");

            migrationBuilder.AddColumn<string>(
                name: "ExternalAddress",
                table: "SIPService",
                type: "nvarchar(max)",
                nullable: true);

            // The column is non-nullable, so existing intercom rows are filled with the default of
            // 0 when it is added.
            migrationBuilder.AddColumn<int>(
                name: "PrimarySIPId",
                table: "IntercomIntegrations",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Each row links one intercom to one door. DTMFCode may be null, but UnlockDelay must
            // always have a value.
            migrationBuilder.CreateTable(
                name: "IntercomDoorAssociation",
                columns: table => new
                {
                    IntercomId = table.Column<int>(type: "int", nullable: false),
                    DoorId = table.Column<int>(type: "int", nullable: false),
                    DTMFCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UnlockDelay = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows only one row per intercom and door pair, so a
                    // second link between the same two is rejected rather than stored twice.
                    table.PrimaryKey("PK_IntercomDoorAssociation", x => new { x.IntercomId, x.DoorId });
                    // With cascade delete, removing a door also removes its intercom links, and
                    // removing an intercom does the same through the next key.
                    table.ForeignKey(
                        name: "FK_IntercomDoorAssociation_Doors_DoorId",
                        column: x => x.DoorId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_IntercomDoorAssociation_IntercomIntegrations_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "IntercomIntegrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Mirrors the door link table, keyed by elevator instead, with the same code and delay
            // columns.
            migrationBuilder.CreateTable(
                name: "IntercomElevatorAssociation",
                columns: table => new
                {
                    IntercomId = table.Column<int>(type: "int", nullable: false),
                    ElevatorId = table.Column<int>(type: "int", nullable: false),
                    DTMFCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UnlockDelay = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntercomElevatorAssociation", x => new { x.IntercomId, x.ElevatorId });
                    table.ForeignKey(
                        name: "FK_IntercomElevatorAssociation_IntercomIntegrations_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "IntercomIntegrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Elevator links point at SoftIntegratedElevators, and deleting an elevator
                    // there cascades to its links.
                    table.ForeignKey(
                        name: "FK_IntercomElevatorAssociation_SoftIntegratedElevators_Elevato~",
                        column: x => x.ElevatorId,
                        principalTable: "SoftIntegratedElevators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The primary key leads with IntercomId, so this separate index serves lookups and
            // cascade checks that filter by DoorId alone.
            migrationBuilder.CreateIndex(
                name: "IX_IntercomDoorAssociation_DoorId",
                table: "IntercomDoorAssociation",
                column: "DoorId");

            migrationBuilder.CreateIndex(
                name: "IX_IntercomElevatorAssociation_ElevatorId",
                table: "IntercomElevatorAssociation",
                column: "ElevatorId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link tables go first, and their door, elevator and intercom links are lost with
            // them.
            migrationBuilder.DropTable(
                name: "IntercomDoorAssociation");

            migrationBuilder.DropTable(
                name: "IntercomElevatorAssociation");

            migrationBuilder.DropColumn(
                name: "ExternalAddress",
                table: "SIPService");

            // Dropping this column discards every stored primary SIP id.
            migrationBuilder.DropColumn(
                name: "PrimarySIPId",
                table: "IntercomIntegrations");

            // Renaming back keeps the values, so each host's Transport value returns under Name.
            migrationBuilder.RenameColumn(
                name: "Transport",
                table: "SIPHost",
                newName: "Name");
        }
    }
}
