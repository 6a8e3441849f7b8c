/*
 * Creates the PostgreSQL table that records each visit: when and how it happened, whether it
 * succeeded, the device used and creation audit data. The Up step builds the columns first and
 * then attaches the primary key and four foreign keys, so every referenced table must already
 * exist when it runs.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class WebTrigger : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every foreign key uses NoAction on update and Restrict on delete, so deleting a
            // referenced administrator, partition, reservation or flow fails while a visit still
            // points to it. The reservation link is composite on Date and RoomId, both nullable;
            // under PostgreSQL's default MATCH SIMPLE, a visit with either value null is not
            // checked against Reservations. DeviceId is required but has no foreign key here.
            migrationBuilder.CreateTable("Visits", table => new
            {
                Id = table.Column<Guid>(nullable: false), ReservationDate = table.Column<DateTime>(nullable: true), ReservationRoomId = table.Column<Guid>(nullable: true), VisitDate = table.Column<DateTime>(nullable: false), VisitType = table.Column<int>(nullable: false), ImagePath = table.Column<string>(nullable: true), Success = table.Column<bool>(nullable: false), SucceedDescription = table.Column<string>(nullable: true), PartitionId = table.Column<Guid>(nullable: false), DeviceId = table.Column<Guid>(nullable: false), FlowId = table.Column<Guid>(nullable: true), CreatorId = table.Column<Guid>(nullable: true), CreateDate = table.Column<DateTime>(type: "timestamptz", nullable: false), CreateUserIp = table.Column<string>(maxLength: 128, nullable: false), CreateSystem = table.Column<string>(maxLength: 128, nullable: false), CreateSource = table.Column<int>(nullable: false), CreateTransactionId = table.Column<string>(maxLength: 128, nullable: false), CreateDescription = table.Column<string>(maxLength: 1024, nullable: true)
            }, null, table =>
            {
            // primary key
            table.PrimaryKey("PK_Visits", x => x.Id);
            // foreign key (1)
            table.ForeignKey("FK_Visits_Administrators_CreatorId", x => x.CreatorId, "Administrators", "Id", null, ReferentialAction.NoAction, ReferentialAction.Restrict);
            // foreign key (2)
            table.ForeignKey("FK_Visits_Partitions_PartitionId", x => x.PartitionId, "Partitions", "Id", null, ReferentialAction.NoAction, ReferentialAction.Restrict);
            // foreign key (3)
            table.ForeignKey("FK_Visits_Reservations_ReservationDate_ReservationRoomId", x => new
            {
                x.ReservationDate,
                x.ReservationRoomId
            }, "Reservations", new[] { "Date", "RoomId" }, null, ReferentialAction.NoAction, ReferentialAction.Restrict);
            // foreign key (4)
            table.ForeignKey("FK_Visits_VisitEnrollmentFlows_FlowId", x => x.FlowId, "VisitEnrollmentFlows", "Id", null, ReferentialAction.NoAction, ReferentialAction.Restrict);
            });
        }
    }
}
