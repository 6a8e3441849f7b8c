/*
 * Up adds a non-nullable flag column to DashboardLayouts and Down drops it, so the two steps undo
 * each other.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
[Migration("20260804130000_AddShowPanelsOnlineWidgetToDashboard")]
public partial class AddShowPanelsOnlineWidgetToDashboard : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // A non-nullable column needs a value for existing rows, so the default of true fills them
        // all in.
        migrationBuilder.AddColumn<bool>(
            name: "ShowPanelsOnlineWidget",
            table: "DashboardLayouts",
            type: "bit",
            nullable: false,
            defaultValue: true);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column loses every stored value, so running Up again resets all layouts to
        // true.
        migrationBuilder.DropColumn(
            name: "ShowPanelsOnlineWidget",
            table: "DashboardLayouts");
    }
}
