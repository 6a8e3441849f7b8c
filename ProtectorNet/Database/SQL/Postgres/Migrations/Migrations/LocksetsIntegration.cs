/*
 * Reverses the lockset integration schema when the migration is rolled back, in a fixed order: the
 * foreign keys from Doors and HardwarePanels go first, then the integration tables, then the
 * indexes, and finally the columns added to both tables. Every step discards stored data, so a
 * rollback loses all lockset integration records and values.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    public partial class LocksetsIntegration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // PostgreSQL refuses to drop a table that another table's foreign key still
            // references, so these three constraints must be removed before
            // LocksetIntegrationConfigs is dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_Cards_MasterCredentialId",
                table: "Doors");

            migrationBuilder.DropForeignKey(
                name: "FK_Doors_LocksetIntegrationConfigs_IntegrationConfigId",
                table: "Doors");

            migrationBuilder.DropForeignKey(
                name: "FK_HardwarePanels_LocksetIntegrationConfigs_IntegrationConfigId",
                table: "HardwarePanels");

            // Each DropTable runs as its own statement, so a table still referenced by a foreign
            // key from a table not yet dropped would block it. Keep LocksetIntegrationConfigs
            // after the Doors and HardwarePanels keys that point to it are gone.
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

            // These indexes cover the IntegrationConfigId and MasterCredentialId columns removed
            // further down, and they are dropped explicitly before those columns.
            migrationBuilder.DropIndex(
                name: "IX_HardwarePanels_IntegrationConfigId",
                table: "HardwarePanels");

            migrationBuilder.DropIndex(
                name: "IX_Doors_MasterCredentialId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_IntegrationConfigId",
                table: "Doors");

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

            // Dropping MasterCredentialId removes only the link from each door. The Cards rows it
            // pointed to stay, because the foreign key was already removed at the start.
            migrationBuilder.DropColumn(
                name: "MasterCredentialId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "IntegrationConfigId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "IntegrationDataJson",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "ParentExternalDeviceId",
                table: "Doors");
        }
    }
}
