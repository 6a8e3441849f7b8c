/*
 * Moves a SQL Server database schema forward and back for alarm panels, through Entity Framework
 * Core migrations. Up caps the installer code and access code values at six characters, adds a
 * nullable master code to panels, and creates three link tables. Those tables tie a stored
 * notification to a panel, partition or zone. Down undoes each step, dropping the link tables
 * before the master code column and then widening the two narrowed columns back to unlimited
 * length.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210921172641_AddMasterCode")]
    public partial class AddMasterCode : Migration
    {
        /// <summary>
        /// Steps run in order in one migration; the column changes come first and do not depend on
        /// the new tables.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Narrowing from nvarchar(max) to six characters makes SQL Server reject the change if
            // any existing InstallerCode is longer than six characters, so such data must be
            // shortened before this runs.
            migrationBuilder.AlterColumn<string>(
                name: "InstallerCode",
                table: "AlarmPanels",
                maxLength: 6,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // The column is nullable, so existing panel rows get NULL and no default value is
            // needed.
            migrationBuilder.AddColumn<string>(
                name: "MasterCode",
                table: "AlarmPanels",
                maxLength: 6,
                nullable: true);

            // The column stays non-null and is narrowed the same way, so every existing access
            // code must already be six characters or fewer.
            migrationBuilder.AlterColumn<string>(
                name: "Value",
                table: "AlarmAccessCodes",
                maxLength: 6,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // Each link table pairs a notification id (long) with the id of one alarm panel (int);
            // the partition and zone tables below follow the same shape.
            migrationBuilder.CreateTable(
                name: "AlarmPanelNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(nullable: false),
                    AlarmPanelId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // Keying on NotificationId alone lets a notification appear at most once in
                    // this table, while one panel can have many notifications.
                    table.PrimaryKey("PK_AlarmPanelNotification", x => x.NotificationId);
                    // Restrict means a panel, or a stored notification, cannot be deleted while a
                    // link row still references it; the link row has to be removed first.
                    table.ForeignKey(
                        name: "FK_AlarmPanelNotification_AlarmPanels_AlarmPanelId",
                        column: x => x.AlarmPanelId,
                        principalTable: "AlarmPanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmPanelNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same pattern for partitions: one row per notification, and deletes of either side
            // are blocked while linked.
            migrationBuilder.CreateTable(
                name: "AlarmPartitionNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(nullable: false),
                    AlarmPartitionId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmPartitionNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AlarmPartitionNotification_AlarmPartitions_AlarmPartitionId",
                        column: x => x.AlarmPartitionId,
                        principalTable: "AlarmPartitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmPartitionNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Same pattern for zones, pointing at the AlarmZones table.
            migrationBuilder.CreateTable(
                name: "AlarmZoneNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(nullable: false),
                    AlarmZoneId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmZoneNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AlarmZoneNotification_AlarmZones_AlarmZoneId",
                        column: x => x.AlarmZoneId,
                        principalTable: "AlarmZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmZoneNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The primary key already covers NotificationId, so these indexes serve lookups from
            // the panel, partition or zone side, such as listing a zone's notifications.
            migrationBuilder.CreateIndex(
                name: "IX_AlarmPanelNotification_AlarmPanelId",
                table: "AlarmPanelNotification",
                column: "AlarmPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmPartitionNotification_AlarmPartitionId",
                table: "AlarmPartitionNotification",
                column: "AlarmPartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmZoneNotification_AlarmZoneId",
                table: "AlarmZoneNotification",
                column: "AlarmZoneId");
        }

        /// <summary>
        /// Reverses Up; the link tables only reference other tables, so they can be dropped before
        /// any column change.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AlarmPanelNotification");

            migrationBuilder.DropTable(
                name: "AlarmPartitionNotification");

            migrationBuilder.DropTable(
                name: "AlarmZoneNotification");

            // Any master codes stored since Up ran are lost here.
            migrationBuilder.DropColumn(
                name: "MasterCode",
                table: "AlarmPanels");

            // Widening back to nvarchar(max) cannot truncate, so these two reversals always
            // succeed on existing data.
            migrationBuilder.AlterColumn<string>(
                name: "InstallerCode",
                table: "AlarmPanels",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldMaxLength: 6,
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "Value",
                table: "AlarmAccessCodes",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 6);
        }
    }
}
