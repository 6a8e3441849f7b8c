/*
 * Adds a non-nullable Virtual bit column to the panel input and relay configuration tables, then
 * marks fixed index ranges on three panel models as virtual. Down drops both columns. In Up the
 * order matters: both columns must exist before the raw SQL updates write Virtual = 1. Each update
 * also renames the matched row and sets both its usage and its default usage to 0.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240503005130_AddPOEVirtualIO")]
    public partial class AddPOEVirtualIO : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get false through the default value, so only the rows the updates
            // below match end up virtual.
            migrationBuilder.AddColumn<bool>(
                name: "Virtual",
                table: "PanelRelayConfigurations",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Same definition as the relay column, so both tables can carry the flag that the
            // updates set.
            migrationBuilder.AddColumn<bool>(
                name: "Virtual",
                table: "PanelInputConfigurations",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Inputs at IndexOnPanel 5 to 8 map to V-1 to V-4, so index 7 becomes 'Input V-3'.
            // Although the join is LEFT, the IN test on hp.PanelModel fails when no panel matches,
            // so rows without a matching panel are left unchanged.
            migrationBuilder.Sql("UPDATE i SET InputUsage = 0, DefaultInputUsage = 0, Name = 'Input V-1', Virtual = 1 FROM PanelInputConfigurations i LEFT JOIN HardwarePanels hp ON i.ParentPanelId = hp.Id WHERE i.IndexOnPanel = 5 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            migrationBuilder.Sql("UPDATE i SET InputUsage = 0, DefaultInputUsage = 0, Name = 'Input V-2', Virtual = 1 FROM PanelInputConfigurations i LEFT JOIN HardwarePanels hp ON i.ParentPanelId = hp.Id WHERE i.IndexOnPanel = 6 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            migrationBuilder.Sql("UPDATE i SET InputUsage = 0, DefaultInputUsage = 0, Name = 'Input V-3', Virtual = 1 FROM PanelInputConfigurations i LEFT JOIN HardwarePanels hp ON i.ParentPanelId = hp.Id WHERE i.IndexOnPanel = 7 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            migrationBuilder.Sql("UPDATE i SET InputUsage = 0, DefaultInputUsage = 0, Name = 'Input V-4', Virtual = 1 FROM PanelInputConfigurations i LEFT JOIN HardwarePanels hp ON i.ParentPanelId = hp.Id WHERE i.IndexOnPanel = 8 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            // Relays use indexes 3 to 7, named V-1 to V-5; index 5, for example, becomes 'Output
            // V-3'. Running an update again writes the same values, so a repeat changes nothing
            // further.
            migrationBuilder.Sql("UPDATE o SET RelayUsage = 0, DefaultRelayUsage = 0, Name = 'Output V-1', Virtual = 1 FROM PanelRelayConfigurations o LEFT JOIN HardwarePanels hp ON o.ParentPanelId = hp.Id WHERE o.IndexOnPanel = 3 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            migrationBuilder.Sql("UPDATE o SET RelayUsage = 0, DefaultRelayUsage = 0, Name = 'Output V-2', Virtual = 1 FROM PanelRelayConfigurations o LEFT JOIN HardwarePanels hp ON o.ParentPanelId = hp.Id WHERE o.IndexOnPanel = 4 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            migrationBuilder.Sql("UPDATE o SET RelayUsage = 0, DefaultRelayUsage = 0, Name = 'Output V-3', Virtual = 1 FROM PanelRelayConfigurations o LEFT JOIN HardwarePanels hp ON o.ParentPanelId = hp.Id WHERE o.IndexOnPanel = 5 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            migrationBuilder.Sql("UPDATE o SET RelayUsage = 0, DefaultRelayUsage = 0, Name = 'Output V-4', Virtual = 1 FROM PanelRelayConfigurations o LEFT JOIN HardwarePanels hp ON o.ParentPanelId = hp.Id WHERE o.IndexOnPanel = 6 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
            migrationBuilder.Sql("UPDATE o SET RelayUsage = 0, DefaultRelayUsage = 0, Name = 'Output V-5', Virtual = 1 FROM PanelRelayConfigurations o LEFT JOIN HardwarePanels hp ON o.ParentPanelId = hp.Id WHERE o.IndexOnPanel = 7 AND hp.PanelModel IN ('POE-ODM-X', 'POE-ODM-M', 'POE-TDM')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the columns are removed; names and usage values written by Up are not restored.
            migrationBuilder.DropColumn(
                name: "Virtual",
                table: "PanelRelayConfigurations");

            migrationBuilder.DropColumn(
                name: "Virtual",
                table: "PanelInputConfigurations");
        }
    }
}
