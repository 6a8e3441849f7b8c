/*
 * EF Core migration for MainDatabaseContext; Down must exactly undo Up so the schema can be rolled
 * back and reapplied.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230110204038_Add HasSnapshot To CameraAssosciationNotification")]
    public partial class AddHasSnapshotToCameraAssosciationNotification : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the false default lets SQL Server fill every
            // existing row when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "HasSnapshot",
                table: "CameraNotificationAssociations",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses its stored values, so re-running Up afterwards resets
            // every row to false.
            migrationBuilder.DropColumn(
                name: "HasSnapshot",
                table: "CameraNotificationAssociations");
        }
    }
}
