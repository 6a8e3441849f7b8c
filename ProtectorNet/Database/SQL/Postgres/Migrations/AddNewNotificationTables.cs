/*
 * Reverses a schema migration on PostgreSQL by dropping sixteen tables and then the PushToken
 * column of MobileCredentials. Entity Framework Core runs Down when the database is rolled back
 * past this migration, and every row stored in those tables is lost with them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    public partial class AddNewNotificationTables : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The drops run one at a time in this order. PostgreSQL refuses to drop a table that
            // another table's foreign key still references, so any table holding such a key must
            // be dropped above the table it points to.
            migrationBuilder.DropTable(
                name: "AdministratorNotification");

            migrationBuilder.DropTable(
                name: "ApartmentAssignment");

            migrationBuilder.DropTable(
                name: "ApartmentNotification");

            migrationBuilder.DropTable(
                name: "ApartmentUser");

            migrationBuilder.DropTable(
                name: "CallLogs");

            migrationBuilder.DropTable(
                name: "ForwardListNumber");

            migrationBuilder.DropTable(
                name: "IntercomDoorAssociation");

            migrationBuilder.DropTable(
                name: "IntercomElevatorAssociation");

            migrationBuilder.DropTable(
                name: "IntercomInput");

            migrationBuilder.DropTable(
                name: "IntercomNotification");

            migrationBuilder.DropTable(
                name: "SIPHost");

            migrationBuilder.DropTable(
                name: "Apartments");

            migrationBuilder.DropTable(
                name: "ForwardLists");

            migrationBuilder.DropTable(
                name: "SIPService");

            migrationBuilder.DropTable(
                name: "Intercoms");

            migrationBuilder.DropTable(
                name: "IntercomIntegrations");

            // Only this column is removed, so MobileCredentials keeps its rows and other data but
            // discards every stored push token.
            migrationBuilder.DropColumn(
                name: "PushToken",
                table: "MobileCredentials");
        }
    }
}
