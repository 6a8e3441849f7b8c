/*
 * Lets a camera snapshot point at an intercom, a camera, or neither, and moves the camera link off
 * the metadata table. Up works in dependency order: it removes the metadata table's foreign key
 * and index before that table's CameraId column, makes CameraSnapshots.CameraId nullable, then
 * adds an indexed IntercomId foreign key. Down undoes each step in reverse and restores the
 * non-nullable columns with a default of 0.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <summary>
    /// Adds a nullable IntercomId FK on CameraSnapshots, makes
    /// CameraSnapshots.CameraId nullable and drops the CameraId
    /// column with its FK and index from CameraSnapshotMetadata.
    /// </summary>
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260519002807_AddIntercomSnapshotFK")]
    public partial class AddIntercomSnapshotFK : Migration
    {
        /// <summary>
        /// SQL Server refuses to drop a column while a foreign key or index still depends on it, so
        /// the three metadata drops must run in this order.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // 1) Drop the CameraSnapshotMetadata FK and its index.
            migrationBuilder.DropForeignKey(
                name: "FK_CameraSnapshotMetadata_Cameras_CameraId",
                table: "CameraSnapshotMetadata");

            migrationBuilder.DropIndex(
                name: "IX_CameraSnapshotMetadata_CameraId",
                table: "CameraSnapshotMetadata");

            // 2) Drop the CameraId column from CameraSnapshotMetadata
            //    and make CameraSnapshots.CameraId nullable.
            migrationBuilder.DropColumn(
                name: "CameraId",
                table: "CameraSnapshotMetadata");

            // Existing rows keep their camera values; only new rows may leave CameraId null.
            migrationBuilder.AlterColumn<int>(
                name: "CameraId",
                table: "CameraSnapshots",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // 3) Add the nullable IntercomId column.
            migrationBuilder.AddColumn<int>(
                name: "IntercomId",
                table: "CameraSnapshots",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_CameraSnapshots_IntercomId",
                table: "CameraSnapshots",
                column: "IntercomId");

            // Restrict means deleting an intercom that still has snapshots is refused rather than
            // cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_CameraSnapshots_Intercoms_IntercomId",
                table: "CameraSnapshots",
                column: "IntercomId",
                principalTable: "Intercoms",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Mirrors Up in reverse: the intercom constraint and index go before their column.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_CameraSnapshots_Intercoms_IntercomId",
                table: "CameraSnapshots");

            migrationBuilder.DropIndex(
                name: "IX_CameraSnapshots_IntercomId",
                table: "CameraSnapshots");

            migrationBuilder.DropColumn(
                name: "IntercomId",
                table: "CameraSnapshots");

            // EF Core sets null values to the default before tightening the column, so an
            // intercom-only snapshot with a null CameraId ends up with CameraId 0.
            migrationBuilder.AlterColumn<int>(
                name: "CameraId",
                table: "CameraSnapshots",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            // Restore in reverse order — recreate the CameraId column
            // and the original CameraSnapshotMetadata FK.
            migrationBuilder.AddColumn<int>(
                name: "CameraId",
                table: "CameraSnapshotMetadata",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The new column holds 0 in every existing row; the camera values dropped in Up are
            // not recovered.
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
