/*
 * Schema migration run by Entity Framework Core against SQL Server, where Up applies the changes
 * and Down undoes them in mirror order. Every column Up adds is non-nullable with a default that
 * fills existing rows, while Down only drops those columns and recreates the removed one.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240208143050_AddSnapshotFeatures")]
    public partial class AddSnapshotFeatures : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, which no later step can recover.
            migrationBuilder.DropColumn(
                name: "ProfileId",
                table: "CameraSnapshots");

            // A non-nullable column needs a default so existing rows can be filled; every existing
            // customer starts at 0.
            migrationBuilder.AddColumn<long>(
                name: "SnapshotSpaceLimit",
                table: "Customers",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // Existing integrators get refresh switched on without any per-row choice.
            migrationBuilder.AddColumn<bool>(
                name: "EnableSnapshotRefresh",
                table: "CameraIntegrators",
                type: "bit",
                nullable: false,
                defaultValue: true);

            // Existing integrators get 60; the unit is not fixed by this code.
            migrationBuilder.AddColumn<int>(
                name: "SnapshotRefreshInterval",
                table: "CameraIntegrators",
                type: "int",
                nullable: false,
                defaultValue: 60);

            migrationBuilder.AddColumn<bool>(
                name: "SnapshotUseNotification",
                table: "CameraIntegrators",
                type: "bit",
                nullable: false,
                defaultValue: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SnapshotSpaceLimit",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "EnableSnapshotRefresh",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "SnapshotRefreshInterval",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "SnapshotUseNotification",
                table: "CameraIntegrators");

            // Recreated as nullable with no default, so every existing snapshot row gets NULL
            // rather than its former value.
            migrationBuilder.AddColumn<int>(
                name: "ProfileId",
                table: "CameraSnapshots",
                type: "int",
                nullable: true);
        }
    }
}
