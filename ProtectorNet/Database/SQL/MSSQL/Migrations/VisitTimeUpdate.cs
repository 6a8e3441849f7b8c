/*
 * Reshapes the Visits table of the main database context. Up swaps the composite link to
 * Reservations for a plain link to Rooms, turns two time columns into start and end time-only
 * fields, and adds day, duration and date-only columns plus a VisitReservation table. Down undoes
 * each step in reverse order. Entity Framework Core runs Up or Down inside its migration pipeline.
 * Within each method the order matters, because SQL Server refuses to drop a column that a foreign
 * key or index still uses.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240906181731_VisitTimeUpdate")]
    public partial class VisitTimeUpdate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first and then its index, so that the ReservationDate column
            // beneath them can be dropped.
            migrationBuilder.DropForeignKey("FK_Visits_Reservations_ReservationDate_ReservationRoomId", "Visits", null);
            migrationBuilder.DropIndex("IX_Visits_ReservationDate_ReservationRoomId", "Visits", null);
            migrationBuilder.DropColumn("ReservationDate", "Visits", null);
            migrationBuilder.DropColumn("_lower", "Visits", null);
            migrationBuilder.DropColumn("_upper", "Visits", null);
            // Renaming rather than dropping keeps each row's stored times, so existing EndTime
            // values now read as start times.
            migrationBuilder.RenameColumn("EndTime", "Visits", "UtcStartTimeOnly", null);
            migrationBuilder.RenameColumn("AutoCheckOutTime", "Visits", "UtcEndTimeOnly", null);
            // Existing rows need a value for each non-nullable column, so they get 0 here and
            // 0001-01-01 in the two date columns below.
            migrationBuilder.AddColumn<int>("DayOfWeek", "Visits", "int", nullable: false, defaultValue: 0);
            migrationBuilder.AddColumn<int>("Duration", "Visits", "int", nullable: false, defaultValue: 0);
            migrationBuilder.AddColumn<int>("Duration2", "Visits", "int", nullable: false, defaultValue: 0);
            migrationBuilder.AddColumn<DateTime>("UtcEndDateOnly", "Visits", "date", nullable: false, defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            migrationBuilder.AddColumn<DateTime>("UtcStartDateOnly", "Visits", "date", nullable: false, defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
            migrationBuilder.CreateTable(
                "VisitReservation",
                table => new
                {
                    VisitId = table.Column<int>("int", nullable: false),
                    ReservationDate = table.Column<DateTime>("date", nullable: false),
                    ReservationRoomId = table.Column<int>("int", nullable: false),
                    Date = table.Column<DateTime>("date", nullable: false),
                    _lower = table.Column<decimal>("decimal(20,0)", nullable: false),
                    _upper = table.Column<decimal>("decimal(20,0)", nullable: false)
                });
            // ReservationRoomId stays on Visits and gets its own index before the foreign key to
            // Rooms uses it.
            migrationBuilder.CreateIndex("IX_Visits_ReservationRoomId", "Visits", "ReservationRoomId");
            migrationBuilder.CreateIndex("IX_VisitReservation_ReservationDate_ReservationRoomId", "VisitReservation", new[] { "ReservationDate", "ReservationRoomId" });
            // Restrict makes deleting a Room fail while any Visit still points at it.
            migrationBuilder.AddForeignKey("FK_Visits_Rooms_ReservationRoomId", "Visits", "ReservationRoomId", "Rooms", principalColumn: "Id", onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Mirrors Up in reverse, so the Rooms key must go before the index it relies on is
            // dropped.
            migrationBuilder.DropForeignKey("FK_Visits_Rooms_ReservationRoomId", "Visits", null);
            migrationBuilder.DropTable("VisitReservation");
            migrationBuilder.DropIndex("IX_Visits_ReservationRoomId", "Visits", null);
            migrationBuilder.DropColumn("DayOfWeek", "Visits", null);
            migrationBuilder.DropColumn("Duration", "Visits", null);
            migrationBuilder.DropColumn("Duration2", "Visits", null);
            migrationBuilder.DropColumn("UtcEndDateOnly", "Visits", null);
            migrationBuilder.DropColumn("UtcStartDateOnly", "Visits", null);
            migrationBuilder.RenameColumn("UtcStartTimeOnly", "Visits", "EndTime");
            migrationBuilder.RenameColumn("UtcEndTimeOnly", "Visits", "AutoCheckOutTime");
            // The column is nullable, so rows restored by this step carry no date, and SQL Server
            // skips the composite foreign key check for any row with a null part.
            migrationBuilder.AddColumn<DateTime>("ReservationDate", "Visits", "date", nullable: true);
            migrationBuilder.AddColumn<decimal>("_lower", "Visits", "decimal(20,0)", nullable: false, defaultValue: 0m);
            migrationBuilder.AddColumn<decimal>("_upper", "Visits", "decimal(20,0)", nullable: false, defaultValue: 0m);
            migrationBuilder.CreateIndex("IX_Visits_ReservationDate_ReservationRoomId", "Visits", new[] { "ReservationDate", "ReservationRoomId" });
            // Rebuilds the original pairing of a Visit's ReservationDate and ReservationRoomId
            // with a Reservation's Date and RoomId.
            migrationBuilder.AddForeignKey("FK_Visits_Reservations_ReservationDate_ReservationRoomId", "Visits", new[] { "ReservationDate", "ReservationRoomId" }, "Reservations", principalColumns: new[] { "Date", "RoomId" }, onDelete: ReferentialAction.Restrict);
        }
    }
}
