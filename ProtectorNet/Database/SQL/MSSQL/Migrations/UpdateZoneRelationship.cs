/*
 * Adds a required AlarmPanelId column to AlarmZones, indexes it and turns it into a foreign key to
 * AlarmPanels.Id. Down removes the same three pieces in the opposite order. The column has to
 * exist before the index and key that name it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210719172138_UpdateZoneRelationship")]
    public partial class UpdateZoneRelationship : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, rows that already exist are filled with 0.
            migrationBuilder.AddColumn<int>(
                name: "AlarmPanelId",
                table: "AlarmZones",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_AlarmZones_AlarmPanelId",
                table: "AlarmZones",
                column: "AlarmPanelId");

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
            // The key and the index go first because SQL Server will not drop a column that a
            // constraint or index still refers to.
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
