/*
 * Builds a link table in which each row ties one stored notification to one logged call. Both keys
 * are enforced against their parent tables, and Down reverses the change in a single step.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260118214044_AddCallNotification")]
    public partial class AddCallNotification : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "CallNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CallId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // The key covers only NotificationId, so a notification can link to at most
                    // one call, while one call may link to many notifications.
                    table.PrimaryKey("PK_CallNotification", x => x.NotificationId);
                    // With Restrict, deleting a CallLogs row fails while any link row points to
                    // it, so the links must be removed first.
                    table.ForeignKey(
                        name: "FK_CallNotification_CallLogs_CallId",
                        column: x => x.CallId,
                        principalTable: "CallLogs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // NotificationId is both primary and foreign key, so every row needs an
                    // existing StoredNotifications Id.
                    table.ForeignKey(
                        name: "FK_CallNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The index is non-unique because many notifications may share one CallId.
            migrationBuilder.CreateIndex(
                name: "IX_CallNotification_CallId",
                table: "CallNotification",
                column: "CallId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its keys and index, and discards all link rows.
            migrationBuilder.DropTable(
                name: "CallNotification");
        }
    }
}
