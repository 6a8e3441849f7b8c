/*
 * Moves the SQL Server schema forward for smart-lock support. Up widens the panel MAC address
 * column and adds nullable device, site and gateway columns to HardwarePanels and Doors. It adds
 * card type, default card format and last-edited columns with defaults, and creates tables for
 * group lock assignments, lock sites, lock credentials and lock devices. The steps run in order,
 * so anything a key points at must already exist: the sites table is created before the devices
 * table that references it, and the door-to-panel foreign key comes last.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220114201605_SchlageLocksets")]
    public partial class SchlageLocksets : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Going from nvarchar(12) to a 16-character limit keeps every stored value, since
            // anything that fit in 12 fits in 16. The column stays non-nullable, as oldNullable is
            // left at false.
            migrationBuilder.AlterColumn<string>(
                name: "PanelMacAddress",
                table: "HardwarePanels",
                maxLength: 16,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(12)",
                oldMaxLength: 12);

            // Every panel column added from here on is nullable with no default, so existing panel
            // rows simply get NULL and the step works on a populated table without any backfill.
            migrationBuilder.AddColumn<int>(
                name: "ADADelay",
                table: "HardwarePanels",
                nullable: true);

            // As a nullable bit this column has three states, true, false and NULL, and existing
            // panels start at NULL.
            migrationBuilder.AddColumn<bool>(
                name: "DPSAuditEnable",
                table: "HardwarePanels",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DeviceReference",
                table: "HardwarePanels",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DoorPropDelay",
                table: "HardwarePanels",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EdgeDeviceType",
                table: "HardwarePanels",
                nullable: true);

            // The timestamp is stored as text rather than a date type, so any ordering or
            // comparison done in SQL on it is a string comparison.
            migrationBuilder.AddColumn<string>(
                name: "EngageTimestamp",
                table: "HardwarePanels",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RelockDelay",
                table: "HardwarePanels",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SerialNumberLong",
                table: "HardwarePanels",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SerialNumberShort",
                table: "HardwarePanels",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SiteReference",
                table: "HardwarePanels",
                nullable: true);

            // The door columns repeat the device fields of the SchlageDevices table created below,
            // so each door row carries its own copy of those values and nothing keeps the two in
            // step.
            migrationBuilder.AddColumn<string>(
                name: "DeviceReference",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DeviceType",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "GatewayName",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "GatewaySerialNumber",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "LinkId",
                table: "Doors",
                nullable: true);

            // Nullable, so doors without a gateway keep NULL. The foreign key added at the end
            // ties it to HardwarePanels.Id, which makes the gateway a panel row.
            migrationBuilder.AddColumn<int>(
                name: "SchlageGatewayId",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SerialNumberLong",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SerialNumberShort",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SiteReference",
                table: "Doors",
                nullable: true);

            // Non-nullable with a default of 1, so every existing customer row receives 1 when the
            // column is added, and SQL inserts that omit it also get 1.
            migrationBuilder.AddColumn<int>(
                name: "DefaultCardFormat",
                table: "Customers",
                nullable: false,
                defaultValue: 1);

            // Existing cards get 0 because the column is non-nullable and needs a value for rows
            // already present.
            migrationBuilder.AddColumn<int>(
                name: "CardType",
                table: "Cards",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "CredentialBitString",
                table: "Cards",
                nullable: true);

            // Existing groups get DateTime.MinValue with Unspecified kind, because a non-nullable
            // column must be filled for rows already in the table.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastEditedOn",
                table: "AccessPrivilegeGroups",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Only a primary key is declared, so the database checks AccessPrivilegeGroupId,
            // UserTimeZoneId and the lock serial number against nothing; rows are tied to groups
            // and locks by value alone.
            migrationBuilder.CreateTable(
                name: "APGEngageLockAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeletedOn = table.Column<DateTime>(nullable: true),
                    UserTimeZoneId = table.Column<int>(nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(nullable: false),
                    EngageLockSerialNumberShort = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key is Id alone, so the same group and lock serial pair can appear in
                    // more than one row.
                    table.PrimaryKey("PK_APGEngageLockAssignments", x => x.Id);
                });

            // Created before SchlageDevices, because that table's foreign key needs this one to
            // exist first.
            migrationBuilder.CreateTable(
                name: "SchlageEngageSites",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(nullable: true),
                    PartitionId = table.Column<int>(nullable: false),
                    SiteId = table.Column<int>(nullable: false),
                    PartitionName = table.Column<string>(nullable: true),
                    SiteKey = table.Column<string>(nullable: true),
                    Base64SiteKey = table.Column<string>(nullable: true),
                    SerialNumber = table.Column<string>(nullable: true),
                    Email = table.Column<string>(nullable: true),
                    Password = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchlageEngageSites", x => x.Id);
                    // Restrict blocks deleting a partition while any site still references it, and
                    // PartitionId is non-nullable, so every site belongs to exactly one partition.
                    table.ForeignKey(
                        name: "FK_SchlageEngageSites_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // StartTime and EndTime are strings, and UserId, CardId and TimeZoneId are
            // non-nullable integers with no foreign keys, so the database enforces neither their
            // format nor their targets.
            migrationBuilder.CreateTable(
                name: "SchlageLockCredentials",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CredentialString = table.Column<string>(nullable: true),
                    StartTime = table.Column<string>(nullable: true),
                    EndTime = table.Column<string>(nullable: true),
                    Role = table.Column<string>(nullable: true),
                    HandicapOpener = table.Column<bool>(nullable: false),
                    LockSerialNumber = table.Column<string>(nullable: true),
                    UserId = table.Column<int>(nullable: false),
                    CardId = table.Column<int>(nullable: false),
                    TimeZoneId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // As with the assignment table, only Id is unique, so several credential rows
                    // may share a card, user and lock serial number.
                    table.PrimaryKey("PK_SchlageLockCredentials", x => x.Id);
                });

            // SchlageEngageSiteId is nullable, so a device row can exist without a site.
            // DoorTimeZoneId and HolidayGroupId are required integers but reference nothing.
            migrationBuilder.CreateTable(
                name: "SchlageDevices",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeletedOn = table.Column<DateTime>(nullable: true),
                    Name = table.Column<string>(nullable: true),
                    DeviceReference = table.Column<string>(nullable: true),
                    DeviceType = table.Column<string>(nullable: true),
                    SerialNumberShort = table.Column<string>(nullable: true),
                    SerialNumberLong = table.Column<string>(nullable: true),
                    SiteReference = table.Column<string>(nullable: true),
                    GatewaySerialNumber = table.Column<string>(nullable: true),
                    GatewayName = table.Column<string>(nullable: true),
                    Timestamp = table.Column<string>(nullable: true),
                    LinkId = table.Column<string>(nullable: true),
                    DoorTimeZoneId = table.Column<int>(nullable: false),
                    HolidayGroupId = table.Column<int>(nullable: false),
                    SchlageEngageSiteId = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchlageDevices", x => x.Id);
                    // Restrict blocks deleting a site that still has devices pointing at it.
                    // Devices whose site is NULL are not affected.
                    table.ForeignKey(
                        name: "FK_SchlageDevices_SchlageEngageSites_SchlageEngageSiteId",
                        column: x => x.SchlageEngageSiteId,
                        principalTable: "SchlageEngageSites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each foreign key column gets its own index, so joins from doors to their gateway
            // panel and the checks behind each Restrict delete can seek on the column instead of
            // scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_Doors_SchlageGatewayId",
                table: "Doors",
                column: "SchlageGatewayId");

            migrationBuilder.CreateIndex(
                name: "IX_SchlageDevices_SchlageEngageSiteId",
                table: "SchlageDevices",
                column: "SchlageEngageSiteId");

            migrationBuilder.CreateIndex(
                name: "IX_SchlageEngageSites_PartitionId",
                table: "SchlageEngageSites",
                column: "PartitionId");

            // Added last, after the column and its index exist. With Restrict, a panel that any
            // door names as its gateway cannot be deleted until those doors are cleared or
            // changed.
            migrationBuilder.AddForeignKey(
                name: "FK_Doors_HardwarePanels_SchlageGatewayId",
                table: "Doors",
                column: "SchlageGatewayId",
                principalTable: "HardwarePanels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
