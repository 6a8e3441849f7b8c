/*
 * Moves the VisitAttendees table from a PIN column to an optional CardId that references Cards,
 * with an index and a foreign key. Down undoes Up's steps in reverse order. The attributes bind
 * the migration to MainDatabaseContext and give the ID that EF Core records once it has been
 * applied.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231102205817_AddingCardId")]
    public partial class AddingCardId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored PIN, and Down cannot bring those values
            // back.
            migrationBuilder.DropColumn(
                name: "PinNumber",
                table: "VisitAttendees");

            // Nullable, so existing rows receive NULL (no card linked) and no default value is
            // needed.
            migrationBuilder.AddColumn<int>(
                name: "CardId",
                table: "VisitAttendees",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_VisitAttendees_CardId",
                table: "VisitAttendees",
                column: "CardId");

            // With Restrict, deleting a Cards row fails while any attendee still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_VisitAttendees_Cards_CardId",
                table: "VisitAttendees",
                column: "CardId",
                principalTable: "Cards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is removed before the index and the column it depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_VisitAttendees_Cards_CardId",
                table: "VisitAttendees");

            migrationBuilder.DropIndex(
                name: "IX_VisitAttendees_CardId",
                table: "VisitAttendees");

            migrationBuilder.DropColumn(
                name: "CardId",
                table: "VisitAttendees");

            // Non-nullable, so existing rows are refilled with 0, because the old PIN values were
            // lost in Up.
            migrationBuilder.AddColumn<int>(
                name: "PinNumber",
                table: "VisitAttendees",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
