/*
 * Rolls back the visit-management schema change by dropping the visit, host, attendee, room,
 * reservation, access-group and enrollment tables one at a time, then removing the PhoneNumber
 * column from Users; Entity Framework Core runs Down when this migration is reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class VisitManagement : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a table that another table's foreign key still
            // references, so any referencing table has to come earlier in this sequence.
            migrationBuilder.DropTable(
                name: "RoomAPGs");

            migrationBuilder.DropTable(
                name: "VisitAPGs");

            migrationBuilder.DropTable(
                name: "VisitAttendees");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentFlowBranches");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentNodeFields");

            migrationBuilder.DropTable(
                name: "VisitHosts");

            migrationBuilder.DropTable(
                name: "Visits");

            migrationBuilder.DropTable(
                name: "Reservations");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentFlows");

            migrationBuilder.DropTable(
                name: "Rooms");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentNodes");

            // Dropping this column deletes every stored phone number along with it.
            migrationBuilder.DropColumn(
                name: "PhoneNumber",
                table: "Users");
        }
    }
}
