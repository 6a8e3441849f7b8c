/*
 * Reverses a schema change on a PostgreSQL database by running the operations in Down in order.
 * Foreign keys go first, then tables, then the indexes and columns they covered. Last, a nullable
 * text column is restored, but none of its data is put back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20251001181625_New34Features")]
public partial class New34Features : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The name must match the constraint name stored in the database exactly, including its
        // ending, or the drop fails.
        migrationBuilder.DropForeignKey(
            name: "FK_APGEngageLockAssignments_AccessPrivilegeGroups_AccessPrivil~",
            table: "APGEngageLockAssignments");

        // This key links Readers to BiometricIntegrators, so it must be dropped before that table
        // is.
        migrationBuilder.DropForeignKey(
            name: "FK_Readers_BiometricIntegrators_BiometricIntegratorId",
            table: "Readers");

        migrationBuilder.DropForeignKey(
            name: "FK_SchlageEngageSites_Sites_SiteId",
            table: "SchlageEngageSites");

        migrationBuilder.DropTable(
            name: "BiometricDevices");

        migrationBuilder.DropTable(
            name: "CameraMatrixTemplates");

        migrationBuilder.DropTable(
            name: "SchlageLockDbUpdates");

        migrationBuilder.DropTable(
            name: "SupremaCredentials");

        // This table is dropped only after the Readers key that refers to it has been removed
        // above.
        migrationBuilder.DropTable(
            name: "BiometricIntegrators");

        migrationBuilder.DropIndex(
            name: "IX_SchlageEngageSites_SiteId",
            table: "SchlageEngageSites");

        // The index comes off before its column, which is dropped below.
        migrationBuilder.DropIndex(
            name: "IX_Readers_BiometricIntegratorId",
            table: "Readers");

        migrationBuilder.DropIndex(
            name: "IX_APGEngageLockAssignments_AccessPrivilegeGroupId",
            table: "APGEngageLockAssignments");

        migrationBuilder.DropColumn(
            name: "CredentialScheduleNumber",
            table: "SchlageLockCredentials");

        // Dropping this column discards every reader's link to an integrator.
        migrationBuilder.DropColumn(
            name: "BiometricIntegratorId",
            table: "Readers");

        // The column is nullable, so existing rows get null here and no earlier values come back.
        migrationBuilder.AddColumn<string>(
            name: "PartitionName",
            table: "SchlageEngageSites",
            type: "text",
            nullable: true);
    }
}
