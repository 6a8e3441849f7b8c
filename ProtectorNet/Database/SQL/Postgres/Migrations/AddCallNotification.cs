/*
 * Applies one schema step forward or back on the PostgreSQL database. Up adds an optional VoIP
 * token to mobile credentials, makes an intercom's primary SIP reference optional, and creates a
 * CallNotification table that links stored notifications to call log rows. Down reverses each of
 * those changes.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260118214243_AddCallNotification")]
    public partial class AddCallNotification : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing credential rows stay valid and get NULL until a
            // token is stored.
            migrationBuilder.AddColumn<string>(
                name: "VoipToken",
                table: "MobileCredentials",
                type: "text",
                nullable: true);

            // Only nullability changes; the column's integer type stays the same.
            migrationBuilder.AlterColumn<int>(
                name: "PrimarySIPId",
                table: "IntercomIntegrations",
                type: "integer",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer");

            // Each row links one stored notification to one call log entry.
            migrationBuilder.CreateTable(
                name: "CallNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CallId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Keying on NotificationId lets each notification link to at most one call,
                    // while one call may have many notifications.
                    table.PrimaryKey("PK_CallNotification", x => x.NotificationId);
                    // Restrict blocks deleting a call log row while notifications still link to
                    // it.
                    table.ForeignKey(
                        name: "FK_CallNotification_CallLogs_CallId",
                        column: x => x.CallId,
                        principalTable: "CallLogs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a stored notification is likewise refused until its link row is
                    // removed first.
                    table.ForeignKey(
                        name: "FK_CallNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The primary key already covers NotificationId, so this index speeds lookups by call.
            migrationBuilder.CreateIndex(
                name: "IX_CallNotification_CallId",
                table: "CallNotification",
                column: "CallId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CallNotification");

            migrationBuilder.DropColumn(
                name: "VoipToken",
                table: "MobileCredentials");

            // Makes the column NOT NULL again, with 0 as its default value.
            migrationBuilder.AlterColumn<int>(
                name: "PrimarySIPId",
                table: "IntercomIntegrations",
                type: "integer",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);
        }
    }
}
