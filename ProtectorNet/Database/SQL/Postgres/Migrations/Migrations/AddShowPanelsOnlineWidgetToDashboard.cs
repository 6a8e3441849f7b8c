/*
 * Adds a non-null boolean ShowPanelsOnlineWidget column to DashboardLayouts when applied, and
 * drops it when rolled back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260804130000_AddShowPanelsOnlineWidgetToDashboard")]
    public partial class AddShowPanelsOnlineWidgetToDashboard : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing layout rows need a value for a non-null column, so each one gets true and
            // shows the widget.
            migrationBuilder.AddColumn<bool>(
                name: "ShowPanelsOnlineWidget",
                table: "DashboardLayouts",
                type: "boolean",
                nullable: false,
                defaultValue: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back loses saved choices; reapplying sets every row to true again.
            migrationBuilder.DropColumn(
                name: "ShowPanelsOnlineWidget",
                table: "DashboardLayouts");
        }
    }
}
