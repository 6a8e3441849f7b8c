/*
 * Reverts this migration's schema change on SQL Server through the Down method, which runs when
 * the migration is rolled back. It drops the PanelModel column from HardwarePanels. It then
 * restores the earlier shape: two nullable key columns on StoredNotifications, an int PanelModelId
 * on HardwarePanels, and a PanelModels lookup table seeded with ten rows. The steps run in
 * dependency order, so tables and columns exist before the indexes and foreign keys that reference
 * them.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class StartMovePanelModel : Migration
    {
        /// <summary>
        /// Every step reverses the schema change. Any values stored in the dropped column are lost,
        /// because nothing here copies them into the restored columns.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This runs first, so the HardwarePanels table is free of the column before the older
            // PanelModelId column is added back beside it.
            migrationBuilder.DropColumn(
                name: "PanelModel",
                table: "HardwarePanels");

            // Nullable, so existing notification rows take the column without needing a value.
            migrationBuilder.AddColumn<int>(
                name: "AlertAcknowledgementAdministratorId",
                table: "StoredNotifications",
                type: "int",
                nullable: true);

            // The final foreign key pairs this bigint column and the int column above with
            // AlertAcknowledgements' AlertNotificationId and AdministratorId in that order. Their
            // types have to line up with those columns.
            migrationBuilder.AddColumn<long>(
                name: "AlertAcknowledgementAlertNotificationId",
                table: "StoredNotifications",
                type: "bigint",
                nullable: true);

            // Non-nullable with a default of 0, so rows already in HardwarePanels receive 0 when
            // the column is added.
            migrationBuilder.AddColumn<int>(
                name: "PanelModelId",
                table: "HardwarePanels",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Id is an identity column seeded at 1 with step 1. The seed rows below supply their
            // Ids explicitly.
            migrationBuilder.CreateTable(
                name: "PanelModels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    FirmwareDeviceType = table.Column<byte>(type: "tinyint", nullable: false),
                    HasIntegratedWifi = table.Column<bool>(type: "bit", nullable: false),
                    HasIntegratedMotion = table.Column<bool>(type: "bit", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    NumOfDoorsSupported = table.Column<int>(type: "int", nullable: false),
                    NumOfElevatorsSupported = table.Column<int>(type: "int", nullable: false),
                    NumOfExpandersSupported = table.Column<int>(type: "int", nullable: false),
                    NumOfInputsSupported = table.Column<int>(type: "int", nullable: false),
                    NumOfReadersSupported = table.Column<int>(type: "int", nullable: false),
                    NumOfRelaysSupported = table.Column<int>(type: "int", nullable: false),
                    PanelType = table.Column<byte>(type: "tinyint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PanelModels", x => x.Id);
                });

            // The column list is alphabetical, not in table-definition order, and each value row
            // follows that list. For example, row 7 gives Name POE-Elevator-64 with 0 doors, 4
            // elevators, 8 expanders, 8 inputs, 2 readers, 8 relays and PanelType 1.
            migrationBuilder.InsertData(
                table: "PanelModels",
                columns: new[] { "Id", "Description", "FirmwareDeviceType", "HasIntegratedMotion", "HasIntegratedWifi", "Name", "NumOfDoorsSupported", "NumOfElevatorsSupported", "NumOfExpandersSupported", "NumOfInputsSupported", "NumOfReadersSupported", "NumOfRelaysSupported", "PanelType" },
                values: new object[,]
                {
                    { 1, "Over The Door Module with POE Power", (byte)0, false, false, "POE-ODM-X", 1, 0, 0, 4, 2, 3, (byte)0 },
                    { 2, "Over The Door Module with POE Power and Integrated Motion", (byte)0, true, false, "POE-ODM-M", 1, 0, 0, 4, 2, 3, (byte)0 },
                    { 3, "Two Door Module with POE Power", (byte)2, false, false, "POE-TDM", 2, 0, 0, 4, 2, 3, (byte)0 },
                    { 4, "Aperio 2 Door Module", (byte)4, false, false, "POE-Aperio-2D", 2, 0, 0, 4, 2, 3, (byte)0 },
                    { 5, "Aperio 4 Door Module", (byte)5, false, false, "POE-Aperio-4D", 4, 0, 0, 4, 4, 3, (byte)0 },
                    { 6, "Aperio 8 Door Module", (byte)6, false, false, "POE-Aperio-8D", 8, 0, 0, 4, 8, 3, (byte)0 },
                    { 7, "Elevator", (byte)7, false, false, "POE-Elevator-64", 0, 4, 8, 8, 2, 8, (byte)1 },
                    { 8, "I/O Panel", (byte)8, false, false, "POE-IO-64", 0, 0, 8, 8, 2, 8, (byte)2 },
                    { 9, "PRS Master Door Panel", (byte)9, false, false, "PRS-Door-Master", 8, 0, 8, 0, 16, 0, (byte)0 },
                    { 10, "PRS Master I/O Panel", (byte)9, false, false, "PRS-IO-Master", 0, 0, 8, 8, 0, 8, (byte)2 }
                });

            // The index lists its columns in the same order as the composite foreign key added at
            // the end.
            migrationBuilder.CreateIndex(
                name: "IX_StoredNotifications_AlertAcknowledgementAlertNotificationId_AlertAcknowledgementAdministratorId",
                table: "StoredNotifications",
                columns: new[] { "AlertAcknowledgementAlertNotificationId", "AlertAcknowledgementAdministratorId" });

            migrationBuilder.CreateIndex(
                name: "IX_HardwarePanels_PanelModelId",
                table: "HardwarePanels",
                column: "PanelModelId");

            // This is added only after PanelModels exists and is seeded. With Restrict, deleting a
            // PanelModels row that a panel still references is rejected instead of cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_HardwarePanels_dbo.PanelModels_PanelModelId",
                table: "HardwarePanels",
                column: "PanelModelId",
                principalTable: "PanelModels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Because both columns are nullable, a notification with either column null is not
            // checked against AlertAcknowledgements.
            migrationBuilder.AddForeignKey(
                name: "FK_StoredNotifications_AlertAcknowledgements_AlertAcknowledgementTempId",
                table: "StoredNotifications",
                columns: new[] { "AlertAcknowledgementAlertNotificationId", "AlertAcknowledgementAdministratorId" },
                principalTable: "AlertAcknowledgements",
                principalColumns: new[] { "AlertNotificationId", "AdministratorId" },
                onDelete: ReferentialAction.Restrict);
        }
    }
}
