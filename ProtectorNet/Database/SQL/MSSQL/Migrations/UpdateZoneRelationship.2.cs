/*
 * Links each alarm zone to an alarm panel through a required column. Up adds the column, its index
 * and the foreign key, and Down drops them in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210719172138_UpdateZoneRelationship")]
    public partial class UpdateZoneRelationship : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing zone rows get 0, so the foreign key below only succeeds if the table is
            // empty or a panel with Id 0 exists.
            migrationBuilder.AddColumn<int>(
                name: "AlarmPanelId",
                table: "AlarmZones",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_AlarmZones_AlarmPanelId",
                table: "AlarmZones",
                column: "AlarmPanelId");

            // Restrict rejects deleting a panel while any zone still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_AlarmZones_AlarmPanels_AlarmPanelId",
                table: "AlarmZones",
                column: "AlarmPanelId",
                principalTable: "AlarmPanels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key goes first because it depends on the column dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_AlarmZones_AlarmPanels_AlarmPanelId",
                table: "AlarmZones");

            migrationBuilder.DropIndex(
                name: "IX_AlarmZones_AlarmPanelId",
                table: "AlarmZones");

            migrationBuilder.DropColumn(
                name: "AlarmPanelId",
                table: "AlarmZones");
        }
    }
}
