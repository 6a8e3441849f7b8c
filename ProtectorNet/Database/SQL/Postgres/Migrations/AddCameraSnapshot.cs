/*
 * Returns the PostgreSQL schema to its earlier shape in one ordered pass: foreign keys first, then
 * whole tables, then indexes and columns, then type changes and restored columns, and finally two
 * re-created foreign keys. Every step is queued on the MigrationBuilder passed into Down, and
 * Entity Framework Core turns the queue into SQL that runs in the order written, so each step
 * relies on the ones above it having succeeded. Data in dropped tables and columns is discarded,
 * and the restored camera columns start empty because nothing copies values back into them.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class AddCameraSnapshot : Migration
    {
        /// <summary>
        /// Entity Framework Core calls this when the database is moved back past this migration.
        /// Each call records an operation rather than touching the database at once, so reordering
        /// lines changes the order of the SQL. For example, moving a DropTable above the
        /// DropForeignKey that points at that table makes PostgreSQL reject the statement, because
        /// a constraint still depends on the table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This key is dropped here and re-created at the end with ReferentialAction.Restrict,
            // so CameraAssociations.DoorId has no constraint between those two steps. The
            // constraint name must match the one in the database exactly.
            migrationBuilder.DropForeignKey(
                name: "FK_CameraAssociations_Doors_DoorId",
                table: "CameraAssociations");

            // Both profile foreign keys on Cameras must be removed before CameraProfile is dropped
            // below. Otherwise that DropTable fails because Cameras still references
            // CameraProfile.
            migrationBuilder.DropForeignKey(
                name: "FK_Cameras_CameraProfile_PrimaryProfileId",
                table: "Cameras");

            migrationBuilder.DropForeignKey(
                name: "FK_Cameras_CameraProfile_SecondaryProfileId",
                table: "Cameras");

            // ParentCameraId points from Cameras back into Cameras. Removing this constraint first
            // lets the matching index and column be dropped later as plain objects.
            migrationBuilder.DropForeignKey(
                name: "FK_Cameras_Cameras_ParentCameraId",
                table: "Cameras");

            // AssaDSRId and ParentDSRID on Doors both point at HardwarePanels, and their keys,
            // indexes and columns are all removed below. ParentPanelId is dropped too, but it
            // keeps its link through the key re-created at the end.
            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_AssaDSRId",
                table: "Doors");

            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_ParentDSRID",
                table: "Doors");

            migrationBuilder.DropForeignKey(
                name: "FK_Doors_HardwarePanels_ParentPanelId",
                table: "Doors");

            // Tables are dropped one at a time, so if a foreign key runs from one of these tables
            // to another, the referencing table must appear earlier in this list. Any table added
            // to this rollback has to be slotted in by the same rule, or PostgreSQL refuses the
            // drop.
            migrationBuilder.DropTable(
                name: "APGDSRLockAssignments");

            migrationBuilder.DropTable(
                name: "CameraCellMotionDetectorRule");

            migrationBuilder.DropTable(
                name: "CameraDiscoveryCredential");

            migrationBuilder.DropTable(
                name: "CameraIntegratorNotification");

            migrationBuilder.DropTable(
                name: "CameraMotionNotification");

            migrationBuilder.DropTable(
                name: "CameraNotification");

            migrationBuilder.DropTable(
                name: "CameraPreset");

            migrationBuilder.DropTable(
                name: "CameraProfileNotification");

            migrationBuilder.DropTable(
                name: "CameraSnapshots");

            migrationBuilder.DropTable(
                name: "OdysseyDSRLink");

            migrationBuilder.DropTable(
                name: "PrivilegeTemplates");

            migrationBuilder.DropTable(
                name: "RecordingStorageNotification");

            migrationBuilder.DropTable(
                name: "RecordingTimeSpans");

            migrationBuilder.DropTable(
                name: "UnknownRecordingServers");

            // From here on come the tables that the earlier drops could have depended on.
            // CameraVideoSource is last, so every table that might still reference it is already
            // gone by then.
            migrationBuilder.DropTable(
                name: "CameraCellMotionDetector");

            migrationBuilder.DropTable(
                name: "CameraProfile");

            migrationBuilder.DropTable(
                name: "RecordingStorage");

            migrationBuilder.DropTable(
                name: "CameraAnalytics");

            migrationBuilder.DropTable(
                name: "CameraAudioEncoderConfiguration");

            migrationBuilder.DropTable(
                name: "CameraVideoEncoderConfiguration");

            migrationBuilder.DropTable(
                name: "CameraVideoSourceConfiguration");

            migrationBuilder.DropTable(
                name: "RecordingSchedules");

            migrationBuilder.DropTable(
                name: "CameraVideoSource");

            // Indexes are dropped explicitly before their columns go. The names follow the
            // IX_Table_Column pattern and must match the index names present in the database.
            migrationBuilder.DropIndex(
                name: "IX_Doors_AssaDSRId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_ParentDSRID",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Cameras_ParentCameraId",
                table: "Cameras");

            migrationBuilder.DropIndex(
                name: "IX_Cameras_PrimaryProfileId",
                table: "Cameras");

            migrationBuilder.DropIndex(
                name: "IX_Cameras_SecondaryProfileId",
                table: "Cameras");

            // Each DropColumn removes the column together with its values in every row. No copy
            // step exists anywhere in this method, so the values are lost.
            migrationBuilder.DropColumn(
                name: "UniqueId",
                table: "StoredNotifications");

            // Nine columns leave LiveCameraRules here. No later statement in this method reads or
            // restores any of them.
            migrationBuilder.DropColumn(
                name: "AllowedDrift",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "Color",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "Icon",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "Offset",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "PostBuffer",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "PreBuffer",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "RetentionPeriod",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "Type",
                table: "LiveCameraRules");

            migrationBuilder.DropColumn(
                name: "UseSecondaryProfile",
                table: "LiveCameraRules");

            // Doors and HardwarePanels both have a column called ShowEvents. Each DropColumn names
            // its own table, so the two drops are independent.
            migrationBuilder.DropColumn(
                name: "DSRAddress",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "DSRPort",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "IsHttp",
                table: "HardwarePanels");

            migrationBuilder.DropColumn(
                name: "ShowEvents",
                table: "HardwarePanels");

            // AccesPointId must keep this exact spelling, because DropColumn targets the column by
            // name. A corrected spelling would name a column that does not exist and the statement
            // would fail.
            migrationBuilder.DropColumn(
                name: "AccesPointId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "AccessPointDescription",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "AccessPointType",
                table: "Doors");

            // AssaDSRId can be dropped now because its foreign key and index were removed above,
            // following the key, index, column order used throughout.
            migrationBuilder.DropColumn(
                name: "AssaDSRId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "BatteryLevel",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "BatteryStatus",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "Confirmed",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DcVoltage",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DoorState",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "ExtendedUnlockTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "FirmwareVersion",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "FirmwareVersionInProgress",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "IsFirmwareTampered",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "LastSeen",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "LockState",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "NetWorkSecurityType",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "NetworkSSID",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "Online",
                table: "Doors");

            // ParentDSRID has different casing from AssaDSRId. Identifiers that Npgsql quotes are
            // case-sensitive in PostgreSQL, so the exact casing matters here.
            migrationBuilder.DropColumn(
                name: "ParentDSRID",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "RadioFirmwareVersion",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "ReloadReason",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "ReloadTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "SerialNumber",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "ShowEvents",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "SyncStatus",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "Tampered",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "TimeOfLastCommunicationError",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "RKey",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "CredentialAction",
                table: "Cards");

            // Cameras loses its descriptive, credential and hierarchy columns in this run of
            // drops. The CameraAddress and CameraInfo columns are added back later, but nothing
            // moves IpAddress or any other value into them.
            migrationBuilder.DropColumn(
                name: "Abilities",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "Capabilities",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "CreatedOn",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "Data",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "Description",
                table: "Cameras");

            // By Entity Framework Core convention, a Discriminator column stores the concrete type
            // of each row in a table-per-hierarchy mapping. Once it is dropped, rows no longer
            // record which derived type they belong to.
            migrationBuilder.DropColumn(
                name: "Discriminator",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "FirmwareVersion",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "HardDelete",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "IpAddress",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "LastUpdated",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "Manufacturer",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "Model",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "ParentCameraId",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "Password",
                table: "Cameras");

            // PrimaryProfileId and SecondaryProfileId are dropped only after their foreign keys
            // and indexes went earlier, so no dependent constraint remains on them.
            migrationBuilder.DropColumn(
                name: "PrimaryProfileId",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "SecondaryProfileId",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "SerialNumber",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "ServerName",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "SourceAddr",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "SourceId",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "SupportPTZ",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "Username",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "HasSnapshot",
                table: "CameraNotificationAssociations");

            // CameraIntegrators loses its login, key and time-sync columns. Version is not dropped
            // but renamed just below, so its values survive.
            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "DiscoveryMode",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "Discriminator",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "EnableServerTimeSync",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "LastConnection",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "LastConnectionIP",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "LastFailedLogin",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "LastLogin",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "LastUpdated",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "PublicKey",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "Secret",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "TimeSyncInterval",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "RequiresMessage",
                table: "AlertRules");

            // RenameColumn keeps both the data and the column type and changes only the name.
            // Whatever Version held now appears under AddressAdditional.
            migrationBuilder.RenameColumn(
                name: "Version",
                table: "CameraIntegrators",
                newName: "AddressAdditional");

            // This narrows StateVal from 256 to 96 characters. PostgreSQL checks existing rows
            // when the type changes, so a stored StateVal of, say, 120 characters makes this ALTER
            // fail with a value-too-long error, and the rollback stops at this step. Such values
            // must be shortened or cleared beforehand.
            migrationBuilder.AlterColumn<string>(
                name: "StateVal",
                table: "StoredNotifications",
                type: "character varying(96)",
                maxLength: 96,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(256)",
                oldMaxLength: 256);

            // The column goes from nullable to NOT NULL. The default of false covers rows inserted
            // later without a value, but the column must hold no NULLs when NOT NULL is applied.
            migrationBuilder.AlterColumn<bool>(
                name: "SyncFailed",
                table: "Cameras",
                type: "boolean",
                nullable: false,
                defaultValue: false,
                oldClrType: typeof(bool),
                oldType: "boolean",
                oldNullable: true);

            // CameraState follows the same nullable-to-NOT NULL pattern as SyncFailed, with 0 as
            // the default for new rows.
            migrationBuilder.AlterColumn<int>(
                name: "CameraState",
                table: "Cameras",
                type: "integer",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // The restored address columns are nullable and limited to 512 characters. Every
            // existing camera row receives NULL in them.
            migrationBuilder.AddColumn<string>(
                name: "CameraAddress1",
                table: "Cameras",
                type: "character varying(512)",
                maxLength: 512,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CameraAddress2",
                table: "Cameras",
                type: "character varying(512)",
                maxLength: 512,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CameraAddress3",
                table: "Cameras",
                type: "character varying(512)",
                maxLength: 512,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CameraAddress4",
                table: "Cameras",
                type: "character varying(512)",
                maxLength: 512,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CameraInfo1",
                table: "Cameras",
                type: "character varying(512)",
                maxLength: 512,
                nullable: true);

            // CameraInfo2 and CameraInfo3 allow 8096 characters, while the other restored text
            // columns allow 512. A longer value is rejected when written.
            migrationBuilder.AddColumn<string>(
                name: "CameraInfo2",
                table: "Cameras",
                type: "character varying(8096)",
                maxLength: 8096,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CameraInfo3",
                table: "Cameras",
                type: "character varying(8096)",
                maxLength: 8096,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CameraInfo4",
                table: "Cameras",
                type: "character varying(512)",
                maxLength: 512,
                nullable: true);

            // CameraType comes back as NULL for every existing row, like the restored address and
            // info columns.
            migrationBuilder.AddColumn<string>(
                name: "CameraType",
                table: "Cameras",
                type: "character varying(512)",
                maxLength: 512,
                nullable: true);

            // PlaybackSync, IntegratorFlags, HTTPSProxy and EnableGpuAcceleration on
            // CameraIntegrators become NOT NULL the same way as SyncFailed, with 0 or false as
            // their defaults.
            migrationBuilder.AlterColumn<int>(
                name: "PlaybackSync",
                table: "CameraIntegrators",
                type: "integer",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "IntegratorFlags",
                table: "CameraIntegrators",
                type: "integer",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            migrationBuilder.AlterColumn<bool>(
                name: "HTTPSProxy",
                table: "CameraIntegrators",
                type: "boolean",
                nullable: false,
                defaultValue: false,
                oldClrType: typeof(bool),
                oldType: "boolean",
                oldNullable: true);

            migrationBuilder.AlterColumn<bool>(
                name: "EnableGpuAcceleration",
                table: "CameraIntegrators",
                type: "boolean",
                nullable: false,
                defaultValue: false,
                oldClrType: typeof(bool),
                oldType: "boolean",
                oldNullable: true);

            // PreferedVideoMatrix is NOT NULL with a default, unlike the restored camera columns.
            // PostgreSQL therefore fills every existing CameraIntegrators row with 0 as the column
            // is added, and the name is used exactly as spelled.
            migrationBuilder.AddColumn<int>(
                name: "PreferedVideoMatrix",
                table: "CameraIntegrators",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // The key is re-created with Restrict, so a door that still has rows in
            // CameraAssociations cannot be deleted. Adding the key checks existing rows, so the
            // step fails if any non-null DoorId points at a door that no longer exists.
            migrationBuilder.AddForeignKey(
                name: "FK_CameraAssociations_Doors_DoorId",
                table: "CameraAssociations",
                column: "DoorId",
                principalTable: "Doors",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // With Restrict, a hardware panel that still has doors under it cannot be deleted.
            // This is the last step and runs after AssaDSRId and ParentDSRID are gone, so of the
            // three Doors-to-HardwarePanels keys dropped at the start, only this one comes back.
            migrationBuilder.AddForeignKey(
                name: "FK_Doors_HardwarePanels_ParentPanelId",
                table: "Doors",
                column: "ParentPanelId",
                principalTable: "HardwarePanels",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
