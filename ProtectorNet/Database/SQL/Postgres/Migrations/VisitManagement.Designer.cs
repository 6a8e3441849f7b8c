using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class VisitManagement : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Rooms_Partitions_PartitionId",
                table: "Rooms");

            migrationBuilder.DropForeignKey(
                name: "FK_Visits_Rooms_ReservationRoomId",
                table: "Visits");

            migrationBuilder.DropTable(
                name: "AnalyticsEngines");

            migrationBuilder.DropTable(
                name: "ApgTag");

            migrationBuilder.DropTable(
                name: "CameraSnapshotMetadata");

            migrationBuilder.DropTable(
                name: "DoorTag");

            migrationBuilder.DropTable(
                name: "Saves");

            migrationBuilder.DropTable(
                name: "TempAPGUsers");

            migrationBuilder.DropTable(
                name: "UserTag");

            migrationBuilder.DropTable(
                name: "VisitReservation");

            migrationBuilder.DropTable(
                name: "EmailTemplates");

            migrationBuilder.DropTable(
                name: "Tags");

            migrationBuilder.DropIndex(
                name: "IX_Visits_ReservationRoomId",
                table: "Visits");

            migrationBuilder.DropIndex(
                name: "IX_Rooms_PartitionId",
                table: "Rooms");

            migrationBuilder.DropPrimaryKey(
                name: "PK_RoomAPGs",
                table: "RoomAPGs");

            migrationBuilder.DropColumn(
                name: "DayOfWeek",
                table: "Visits");

            migrationBuilder.DropColumn(
                name: "Duration",
                table: "Visits");

            migrationBuilder.DropColumn(
                name: "Duration2",
                table: "Visits");

            migrationBuilder.DropColumn(
                name: "UtcEndDateOnly",
                table: "Visits");

            migrationBuilder.DropColumn(
                name: "UtcStartDateOnly",
                table: "Visits");

            migrationBuilder.DropColumn(
                name: "IsTemporary",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "SendDisabled",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "PartitionId",
                table: "Rooms");

            migrationBuilder.DropColumn(
                name: "Version",
                table: "Reservations");

            migrationBuilder.DropColumn(
                name: "AnalyticsEngineId",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "IgnoreSending",
                table: "AccessPrivilegeGroupUsers");

            migrationBuilder.DropColumn(
                name: "Disabled",
                table: "AccessPrivilegeGroups");

            migrationBuilder.RenameColumn(
                name: "UtcStartTimeOnly",
                table: "Visits",
                newName: "EndTime");

            migrationBuilder.RenameColumn(
                name: "UtcEndTimeOnly",
                table: "Visits",
                newName: "AutoCheckOutTime");

            migrationBuilder.AddColumn<DateTime>(
                name: "ReservationDate",
                table: "Visits",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ReservationId",
                table: "Visits",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "_lower",
                table: "Visits",
                type: "numeric(20,0)",
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<decimal>(
                name: "_upper",
                table: "Visits",
                type: "numeric(20,0)",
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AlterColumn<int>(
                name: "UserId",
                table: "VisitHosts",
                type: "integer",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AddColumn<int>(
                name: "AdministratorId",
                table: "VisitHosts",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Id",
                table: "RoomAPGs",
                type: "integer",
                nullable: false,
                defaultValue: 0)
                .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            migrationBuilder.AddPrimaryKey(
                name: "PK_RoomAPGs",
                table: "RoomAPGs",
                column: "Id");

            migrationBuilder.CreateIndex(
                name: "IX_Visits_ReservationDate_ReservationRoomId",
                table: "Visits",
                columns: new[] { "ReservationDate", "ReservationRoomId" });

            migrationBuilder.CreateIndex(
                name: "IX_VisitHosts_AdministratorId",
                table: "VisitHosts",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitAttendees_CardId",
                table: "VisitAttendees",
                column: "CardId");

            migrationBuilder.CreateIndex(
                name: "IX_RoomAPGs_RoomId",
                table: "RoomAPGs",
                column: "RoomId");

            migrationBuilder.AddForeignKey(
                name: "FK_VisitAttendees_Cards_CardId",
                table: "VisitAttendees",
                column: "CardId",
                principalTable: "Cards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_VisitHosts_Administrators_AdministratorId",
                table: "VisitHosts",
                column: "AdministratorId",
                principalTable: "Administrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Visits_Reservations_ReservationDate_ReservationRoomId",
                table: "Visits",
                columns: new[] { "ReservationDate", "ReservationRoomId" },
                principalTable: "Reservations",
                principalColumns: new[] { "Date", "RoomId" },
                onDelete: ReferentialAction.Restrict);
        }
    }
}
