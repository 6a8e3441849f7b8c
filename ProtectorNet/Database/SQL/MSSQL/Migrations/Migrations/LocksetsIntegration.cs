/*
 * Reverses the lockset integration schema in a fixed order. First it removes the foreign keys from
 * Doors and HardwarePanels to the config table. Then it drops the integration tables, then each
 * table's index on IntegrationConfigId, and last the integration columns.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations;

/// <inheritdoc />
public partial class LocksetsIntegration : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Both foreign keys must go before LocksetIntegrationConfigs is dropped, because SQL
        // Server refuses to drop a table that another table still references.
        migrationBuilder.DropForeignKey(
            name: "FK_Doors_LocksetIntegrationConfigs_IntegrationConfigId",
            table: "Doors");

        migrationBuilder.DropForeignKey(
            name: "FK_HardwarePanels_LocksetIntegrationConfigs_IntegrationConfigId",
            table: "HardwarePanels");

        // Tables are dropped one by one in this sequence; moving a drop ahead of a table that
        // still references it would make SQL Server reject that statement.
        migrationBuilder.DropTable(
            name: "APGLocksetAssignment");

        migrationBuilder.DropTable(
            name: "LocksetIntegrationDeviceLinks");

        migrationBuilder.DropTable(
            name: "LocksetIntegrationPendingConfigures");

        migrationBuilder.DropTable(
            name: "LocksetIntegrationSnapshots");

        migrationBuilder.DropTable(
            name: "LocksetIntegrationDevices");

        migrationBuilder.DropTable(
            name: "LocksetIntegrationJobItems");

        migrationBuilder.DropTable(
            name: "LocksetIntegrationConfigs");

        migrationBuilder.DropTable(
            name: "LocksetIntegrationJobs");

        // The IntegrationConfigId indexes must be removed before their columns, since SQL Server
        // cannot drop a column an index still depends on.
        migrationBuilder.DropIndex(
            name: "IX_HardwarePanels_IntegrationConfigId",
            table: "HardwarePanels");

        migrationBuilder.DropIndex(
            name: "IX_Doors_IntegrationConfigId",
            table: "Doors");

        // Any values held in these columns, including the IntegrationDataJson text, are discarded
        // with them.
        migrationBuilder.DropColumn(
            name: "ExternalDeviceId",
            table: "HardwarePanels");

        migrationBuilder.DropColumn(
            name: "ExternalKey",
            table: "HardwarePanels");

        migrationBuilder.DropColumn(
            name: "IntegrationConfigId",
            table: "HardwarePanels");

        migrationBuilder.DropColumn(
            name: "IntegrationDataJson",
            table: "HardwarePanels");

        migrationBuilder.DropColumn(
            name: "ExternalDeviceId",
            table: "Doors");

        migrationBuilder.DropColumn(
            name: "ExternalKey",
            table: "Doors");

        migrationBuilder.DropColumn(
            name: "IntegrationConfigId",
            table: "Doors");

        migrationBuilder.DropColumn(
            name: "IntegrationDataJson",
            table: "Doors");

        // This is the one integration column removed from Doors that has no HardwarePanels
        // counterpart here.
        migrationBuilder.DropColumn(
            name: "ParentExternalDeviceId",
            table: "Doors");
    }
}
