/*
 * EF Core runs Up to move the schema forward and Down to roll it back, and Down undoes Up's steps
 * in reverse order so the index exists again before the key is re-added.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;
/// <inheritdoc />
[DbContext(typeof(MainDatabaseContext))]
[Migration("20240202195629_TempAPGUserRecord")]
public partial class TempAPGUserRecord : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Only the constraint and its index are removed; the CardId column and its values stay in
        // VisitAttendees.
        migrationBuilder.DropForeignKey(
            name: "FK_VisitAttendees_Cards_CardId",
            table: "VisitAttendees");

        migrationBuilder.DropIndex(
            name: "IX_VisitAttendees_CardId",
            table: "VisitAttendees");

        // No key or index is declared, so the same pair can be stored more than once.
        migrationBuilder.CreateTable(
            name: "TempAPGUsers",
            columns: table => new
            {
                APGId = table.Column<int>(type: "int", nullable: false),
                UserId = table.Column<int>(type: "int", nullable: false)
            });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back deletes any rows held in this table.
        migrationBuilder.DropTable(
            name: "TempAPGUsers");

        migrationBuilder.CreateIndex(
            name: "IX_VisitAttendees_CardId",
            table: "VisitAttendees",
            column: "CardId");

        // Restrict stops deleting a card an attendee still references; adding the key fails if any
        // CardId has no matching Cards.Id.
        migrationBuilder.AddForeignKey(
            name: "FK_VisitAttendees_Cards_CardId",
            table: "VisitAttendees",
            column: "CardId",
            principalTable: "Cards",
            principalColumn: "Id",
            onDelete: ReferentialAction.Restrict);
    }
}
