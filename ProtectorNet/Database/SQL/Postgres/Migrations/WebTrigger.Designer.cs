#pragma warning disable 618
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240427213645_WebTrigger")]
    public partial class WebTrigger : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Cards_EntraIDCredentialConfigurations_EntraConfigId",
                table: "Cards");

            migrationBuilder.DropTable(
                name: "CardMapping");

            migrationBuilder.DropTable(
                name: "EntraIDConfigs");

            migrationBuilder.DropTable(
                name: "EntraIDCredentialConfigurations");

            migrationBuilder.DropTable(
                name: "EvoSaffireReaderAssignments");

            migrationBuilder.DropTable(
                name: "HolidayTemplates");

            migrationBuilder.DropTable(
                name: "ReportEmailSettings");

            migrationBuilder.DropTable(
                name: "RoomAPGs");

            migrationBuilder.DropTable(
                name: "TorneTraConfigs");

            migrationBuilder.DropTable(
                name: "VisitAPGs");

            migrationBuilder.DropTable(
                name: "VisitAttendees");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentFlowBranches");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentNodeFields");

            migrationBuilder.DropTable(
                name: "VisitHosts");

            migrationBuilder.DropTable(
                name: "Visits");

            migrationBuilder.DropTable(
                name: "Reservations");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentFlows");

            migrationBuilder.DropTable(
                name: "Rooms");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentNodes");

            migrationBuilder.DropIndex(
                name: "IX_Cards_EntraConfigId",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "LastUpdated",
                table: "UserTimeZones");

            migrationBuilder.DropColumn(
                name: "EntraId",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "PhoneNumber",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "InputAction2Code",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "InputAction2StartDelay",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "InputAction2Target",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "InputActionCondition",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "AutoRelockTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "ExtendedOperateTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "KabaEvoDeviceId",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "KeyCodeEnabled",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "OneTouchRelock",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "OperateTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "Volume",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "AllowKabaEvo",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "ObsidianClientId",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "ObsidianClientSecret",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "SnapshotSpaceLimit",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "UniqueServerId",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "EntraConfigId",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "KabaCredentialId",
                table: "Cards");
            migrationBuilder.DropColumn(
                name: "TorneTraRegristrationToken",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "EnableSnapshotRefresh",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "SnapshotRefreshInterval",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "SnapshotUseNotification",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "WebAllowList",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebAuthKey",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebAuthType",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebAuthValue",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebMethod",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebRoute",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "EntraDeltaLink",
                table: "AccessPrivilegeGroups");

            migrationBuilder.DropColumn(
                name: "EntraID",
                table: "AccessPrivilegeGroups");

            migrationBuilder.DropColumn(
                name: "LastEntraSync",
                table: "AccessPrivilegeGroups");

            migrationBuilder.AddColumn<int>(
                name: "ProfileId",
                table: "CameraSnapshots",
                type: "integer",
                nullable: true);
        }
    }
}
