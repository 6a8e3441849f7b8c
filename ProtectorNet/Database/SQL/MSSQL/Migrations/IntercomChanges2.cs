/*
 * Renames the IntercomServers table to IntercomIntegrations in a SQL Server schema, and renames it
 * back on rollback. Up first drops both foreign keys that touch the table and its primary key. It
 * then renames the table and its RecordingServerId index, and recreates the key and both foreign
 * keys with names built from the new table name. Down runs the same steps in mirror order to
 * restore the old names. No columns or data change, so rows keep their Id and link values
 * throughout.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250419043137_IntercomChanges2")]
    public partial class IntercomChanges2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Intercoms link points at this table's primary key, so it must be dropped before
            // that key can be.
            migrationBuilder.DropForeignKey(
                name: "FK_Intercoms_IntercomServers_IntercomIntegrationId",
                table: "Intercoms");

            migrationBuilder.DropForeignKey(
                name: "FK_IntercomServers_CameraIntegrators_RecordingServerId",
                table: "IntercomServers");

            // Dropped only so it can be added back under a name that matches the new table name.
            migrationBuilder.DropPrimaryKey(
                name: "PK_IntercomServers",
                table: "IntercomServers");

            migrationBuilder.RenameTable(
                name: "IntercomServers",
                newName: "IntercomIntegrations");

            // Addressed by the new table name, since the rename above has already run.
            migrationBuilder.RenameIndex(
                name: "IX_IntercomServers_RecordingServerId",
                table: "IntercomIntegrations",
                newName: "IX_IntercomIntegrations_RecordingServerId");

            // Uses the same Id column as before; only the constraint name changes.
            migrationBuilder.AddPrimaryKey(
                name: "PK_IntercomIntegrations",
                table: "IntercomIntegrations",
                column: "Id");

            // With Restrict, a CameraIntegrators row that is still referenced here cannot be
            // deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_IntercomIntegrations_CameraIntegrators_RecordingServerId",
                table: "IntercomIntegrations",
                column: "RecordingServerId",
                principalTable: "CameraIntegrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Added last because it needs the primary key restored above; with Restrict, an
            // integration that still has intercoms cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Intercoms_IntercomIntegrations_IntercomIntegrationId",
                table: "Intercoms",
                column: "IntercomIntegrationId",
                principalTable: "IntercomIntegrations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both links are dropped before the key, as in Up, since the Intercoms link depends on
            // that key.
            migrationBuilder.DropForeignKey(
                name: "FK_IntercomIntegrations_CameraIntegrators_RecordingServerId",
                table: "IntercomIntegrations");

            migrationBuilder.DropForeignKey(
                name: "FK_Intercoms_IntercomIntegrations_IntercomIntegrationId",
                table: "Intercoms");

            migrationBuilder.DropPrimaryKey(
                name: "PK_IntercomIntegrations",
                table: "IntercomIntegrations");

            migrationBuilder.RenameTable(
                name: "IntercomIntegrations",
                newName: "IntercomServers");

            // Uses the old table name because the table was renamed back just above.
            migrationBuilder.RenameIndex(
                name: "IX_IntercomIntegrations_RecordingServerId",
                table: "IntercomServers",
                newName: "IX_IntercomServers_RecordingServerId");

            migrationBuilder.AddPrimaryKey(
                name: "PK_IntercomServers",
                table: "IntercomServers",
                column: "Id");

            // Recreated with the old names so the schema matches its state before Up ran.
            migrationBuilder.AddForeignKey(
                name: "FK_Intercoms_IntercomServers_IntercomIntegrationId",
                table: "Intercoms",
                column: "IntercomIntegrationId",
                principalTable: "IntercomServers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_IntercomServers_CameraIntegrators_RecordingServerId",
                table: "IntercomServers",
                column: "RecordingServerId",
                principalTable: "CameraIntegrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
