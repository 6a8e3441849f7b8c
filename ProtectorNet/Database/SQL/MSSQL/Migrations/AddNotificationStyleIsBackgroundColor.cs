/*
 * Entity Framework Core applies Up to move the schema forward and Down to reverse it; the
 * attributes bind the migration to MainDatabaseContext and the timestamped ID orders it among
 * other migrations.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250211160406_AddNotificationStyleIsBackgroundColor")]
    public partial class AddNotificationStyleIsBackgroundColor : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column permanently discards any dates already stored in it.
            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "APGEngageLockAssignments");

            // The column is non-nullable, so the default of false is what fills the rows that
            // already exist.
            migrationBuilder.AddColumn<bool>(
                name: "IsBackgroundColor",
                table: "NotificationStyles",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsBackgroundColor",
                table: "NotificationStyles");

            // The restored column is nullable, so existing rows get NULL; values dropped by Up are
            // not recovered.
            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedOn",
                table: "APGEngageLockAssignments",
                type: "datetime2",
                nullable: true);
        }
    }
}
