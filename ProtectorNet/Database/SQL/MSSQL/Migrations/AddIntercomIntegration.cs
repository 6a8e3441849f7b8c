/*
 * Undoes the intercom change in one pass: drops eight tables, each dependent-looking table
 * (ApartmentAssignment, ApartmentUser, ForwardListNumber, IntercomInput) ahead of its parent, with
 * IntercomServers last, then re-adds the lock-assignment deletion column.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class AddIntercomIntegration : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a table still referenced by a foreign key, so dependent
            // tables stay above the tables they point to.
            migrationBuilder.DropTable(
                name: "ApartmentAssignment");

            migrationBuilder.DropTable(
                name: "ApartmentUser");

            migrationBuilder.DropTable(
                name: "ForwardListNumber");

            migrationBuilder.DropTable(
                name: "IntercomInput");

            migrationBuilder.DropTable(
                name: "Apartments");

            migrationBuilder.DropTable(
                name: "ForwardLists");

            migrationBuilder.DropTable(
                name: "Intercoms");

            migrationBuilder.DropTable(
                name: "IntercomServers");

            // Nullable with no default, so every existing row gets NULL and no earlier deletion
            // times come back.
            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedOn",
                table: "APGEngageLockAssignments",
                type: "datetime2",
                nullable: true);
        }
    }
}
