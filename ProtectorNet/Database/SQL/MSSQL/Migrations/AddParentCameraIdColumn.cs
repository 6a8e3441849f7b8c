/*
 * Adds an optional link from each Cameras row to another camera's Id, with an index on it and a
 * reference check. Rolling back removes the three pieces in reverse order.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

/// <inheritdoc />
public partial class AddParentCameraIdColumn : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable so existing rows stay valid without a value, and null means the camera has no
        // parent.
        migrationBuilder.AddColumn<int>(
            name: "ParentCameraId",
            table: "Cameras",
            type: "int",
            nullable: true);

        migrationBuilder.CreateIndex(
            name: "IX_Cameras_ParentCameraId",
            table: "Cameras",
            column: "ParentCameraId");

        // With Restrict, deleting a camera fails while any other camera still names it as parent.
        migrationBuilder.AddForeignKey(
            name: "FK_Cameras_Cameras_ParentCameraId",
            table: "Cameras",
            column: "ParentCameraId",
            principalTable: "Cameras",
            principalColumn: "Id",
            onDelete: ReferentialAction.Restrict);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The reference check goes first because the column it uses cannot be dropped while it
        // exists.
        migrationBuilder.DropForeignKey(
            name: "FK_Cameras_Cameras_ParentCameraId",
            table: "Cameras");

        migrationBuilder.DropIndex(
            name: "IX_Cameras_ParentCameraId",
            table: "Cameras");

        migrationBuilder.DropColumn(
            name: "ParentCameraId",
            table: "Cameras");
    }
}
