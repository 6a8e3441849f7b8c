/*
 * Renames the Doors table's DSRId column to ParentDSRID, along with its index and its foreign key
 * to HardwarePanels.Id, and adds a nullable AssaDSRId column with its own index and foreign key.
 * Down undoes every step in reverse. In both directions, a foreign key is dropped before its
 * column is renamed or removed and is re-created only afterwards.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20221215150251_DoorDSRRelationshipChanges")]
    public partial class DoorDSRRelationshipChanges : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming a column does not rename its constraint, so the old key is dropped here and
            // re-added under the new name at the end of Up.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_DSRId",
                table: "Doors");

            migrationBuilder.RenameColumn(
                name: "DSRId",
                table: "Doors",
                newName: "ParentDSRID");

            // The index keeps its old name after the column rename unless it is renamed
            // explicitly.
            migrationBuilder.RenameIndex(
                name: "IX_Doors_DSRId",
                table: "Doors",
                newName: "IX_Doors_ParentDSRID");

            // Nullable, so existing doors get NULL and need no second panel.
            migrationBuilder.AddColumn<int>(
                name: "AssaDSRId",
                table: "Doors",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Doors_AssaDSRId",
                table: "Doors",
                column: "AssaDSRId");

            // With Restrict, deleting a hardware panel fails while any door still points at it
            // through either column.
            migrationBuilder.AddForeignKey(
                name: "FK_Doors_HardwarePanels_AssaDSRId",
                table: "Doors",
                column: "AssaDSRId",
                principalTable: "HardwarePanels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Doors_HardwarePanels_ParentDSRID",
                table: "Doors",
                column: "ParentDSRID",
                principalTable: "HardwarePanels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both keys go first: a constrained column cannot be dropped, and the parent key's
            // name is tied to the column being renamed back.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_AssaDSRId",
                table: "Doors");

            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_ParentDSRID",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_AssaDSRId",
                table: "Doors");

            // Any AssaDSRId values stored since Up are lost on rollback.
            migrationBuilder.DropColumn(
                name: "AssaDSRId",
                table: "Doors");

            migrationBuilder.RenameColumn(
                name: "ParentDSRID",
                table: "Doors",
                newName: "DSRId");

            migrationBuilder.RenameIndex(
                name: "IX_Doors_ParentDSRID",
                table: "Doors",
                newName: "IX_Doors_DSRId");

            // Restores the constraint under its original name on the restored column.
            migrationBuilder.AddForeignKey(
                name: "FK_Doors_HardwarePanels_DSRId",
                table: "Doors",
                column: "DSRId",
                principalTable: "HardwarePanels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
