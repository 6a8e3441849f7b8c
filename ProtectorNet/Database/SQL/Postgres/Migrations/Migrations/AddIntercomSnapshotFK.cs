/*
 * Reshapes the schema so that camera snapshots and map objects can point at an intercom, and so
 * that a snapshot no longer needs a camera. Up drops the CameraId foreign key, index and column
 * from CameraSnapshotMetadata. It then adds nullable IntercomId columns to MapObjects and
 * CameraSnapshots, each with its own index and a foreign key to Intercoms. Down undoes each step
 * in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260519184923_AddIntercomSnapshotFK")]
    public partial class AddIntercomSnapshotFK : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key and the index go before the column they depend on. Dropping the
            // column discards its values, so Down cannot bring them back.
            migrationBuilder.DropForeignKey(
                name: "FK_CameraSnapshotMetadata_Cameras_CameraId",
                table: "CameraSnapshotMetadata");

            migrationBuilder.DropIndex(
                name: "IX_CameraSnapshotMetadata_CameraId",
                table: "CameraSnapshotMetadata");

            migrationBuilder.DropColumn(
                name: "CameraId",
                table: "CameraSnapshotMetadata");

            // Nullable, so existing map objects get null and need no backfill.
            migrationBuilder.AddColumn<int>(
                name: "IntercomId",
                table: "MapObjects",
                type: "integer",
                nullable: true);

            // Existing snapshots keep their camera values. New rows may leave CameraId null, for
            // example when a snapshot has only an intercom.
            migrationBuilder.AlterColumn<int>(
                name: "CameraId",
                table: "CameraSnapshots",
                type: "integer",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AddColumn<int>(
                name: "IntercomId",
                table: "CameraSnapshots",
                type: "integer",
                nullable: true);

            // Indexes are created before the foreign keys, so lookups by IntercomId, including the
            // reference check when an intercom is deleted, need no table scan.
            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_IntercomId",
                table: "MapObjects",
                column: "IntercomId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraSnapshots_IntercomId",
                table: "CameraSnapshots",
                column: "IntercomId");

            // With Restrict, deleting an intercom fails while any snapshot or map object still
            // refers to it.
            migrationBuilder.AddForeignKey(
                name: "FK_CameraSnapshots_Intercoms_IntercomId",
                table: "CameraSnapshots",
                column: "IntercomId",
                principalTable: "Intercoms",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_MapObjects_Intercoms_IntercomId",
                table: "MapObjects",
                column: "IntercomId",
                principalTable: "Intercoms",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first because they depend on the indexes and columns
            // dropped after them.
            migrationBuilder.DropForeignKey(
                name: "FK_CameraSnapshots_Intercoms_IntercomId",
                table: "CameraSnapshots");

            migrationBuilder.DropForeignKey(
                name: "FK_MapObjects_Intercoms_IntercomId",
                table: "MapObjects");

            migrationBuilder.DropIndex(
                name: "IX_MapObjects_IntercomId",
                table: "MapObjects");

            migrationBuilder.DropIndex(
                name: "IX_CameraSnapshots_IntercomId",
                table: "CameraSnapshots");

            migrationBuilder.DropColumn(
                name: "IntercomId",
                table: "MapObjects");

            migrationBuilder.DropColumn(
                name: "IntercomId",
                table: "CameraSnapshots");

            // Snapshots saved with a null CameraId need a value once the column becomes
            // non-nullable, and 0 is the value supplied.
            migrationBuilder.AlterColumn<int>(
                name: "CameraId",
                table: "CameraSnapshots",
                type: "integer",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // Every existing metadata row gets null, because the camera values removed by Up are
            // gone.
            migrationBuilder.AddColumn<int>(
                name: "CameraId",
                table: "CameraSnapshotMetadata",
                type: "integer",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_CameraSnapshotMetadata_CameraId",
                table: "CameraSnapshotMetadata",
                column: "CameraId");

            migrationBuilder.AddForeignKey(
                name: "FK_CameraSnapshotMetadata_Cameras_CameraId",
                table: "CameraSnapshotMetadata",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
