/*
 * Up and Down mirror each other so the change can be rolled back, with Down reversing Up's steps
 * in the opposite order. The attributes bind the migration to its context and give the identifier
 * that orders it in the migration history.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250211160724_AddNotificationStyleIsBackgroundColor")]
    public partial class AddNotificationStyleIsBackgroundColor : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stored deletion timestamps are lost here, and Down re-creates the column empty, so
            // they do not return.
            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "APGEngageLockAssignments");

            // The false default fills existing rows, since PostgreSQL refuses a non-null column
            // without one on a populated table.
            migrationBuilder.AddColumn<bool>(
                name: "IsBackgroundColor",
                table: "NotificationStyles",
                type: "boolean",
                nullable: false,
                defaultValue: false
                );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsBackgroundColor",
                table: "NotificationStyles");

            // Nullable with no default, so existing rows receive null.
            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedOn",
                table: "APGEngageLockAssignments",
                type: "timestamp with time zone",
                nullable: true);
        }
    }
}
