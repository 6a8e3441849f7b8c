/*
 * Removes the CameraSnapshots-to-CameraProfile foreign key on update; EF Core orders this
 * migration by the ID in its attribute.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [MigrationAttribute("20240418141614_SnapshotProfileNotRequired")]
    [DbContext(typeof(MainDatabaseContext))]
    public partial class SnapshotProfileNotRequired : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The name must match the existing constraint exactly, or the drop fails.
            migrationBuilder.DropForeignKey("FK_CameraSnapshots_CameraProfile_CameraProfileId", "CameraSnapshots");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
