using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class Add_Firmware_Features : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "POEAction",
                table: "UserReaderPanelActions");

            migrationBuilder.DropColumn(
                name: "POEReaderAction",
                table: "Readers");

            migrationBuilder.DropColumn(
                name: "ReaderPinDigitMax",
                table: "Readers");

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
                name: "LinkedIOIndex",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "SoftwareInput",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "SoftwareInputInitValue",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "UseLinkedInput",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "UseLinkedRelay",
                table: "PanelInputConfigurations");

            migrationBuilder.DropColumn(
                name: "DoNotUnlockInput",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DoNotUnlockInputOutsideRequestOnly",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DoNotUnlockInputWhenOff",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "KeepUnlockedInputWhenOff",
                table: "Doors");

            migrationBuilder.AlterColumn<int>(
                name: "PanelActionId",
                table: "UserReaderPanelActions",
                type: "integer",
                nullable: false,
                oldClrType: typeof(int),
                oldNullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "GlobalExternalBuzzer",
                table: "PanelRelayConfigurations",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "GlobalExternalBuzzerDisableHeldOpen",
                table: "PanelRelayConfigurations",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}
