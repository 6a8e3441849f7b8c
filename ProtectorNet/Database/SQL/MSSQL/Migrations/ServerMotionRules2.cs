/*
 * Pairs an Up step that drops Y18 from CameraMotionNotification with a Down step that re-adds it,
 * and the attributes bind it to MainDatabaseContext and order it by its timestamped id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230929180712_ServerMotionRules2")]
    public partial class ServerMotionRules2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so rolling back cannot restore them.
            migrationBuilder.DropColumn(
                name: "Y18",
                table: "CameraMotionNotification");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows need the default of 0 when it
            // returns.
            migrationBuilder.AddColumn<long>(
                name: "Y18",
                table: "CameraMotionNotification",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);
        }
    }
}
