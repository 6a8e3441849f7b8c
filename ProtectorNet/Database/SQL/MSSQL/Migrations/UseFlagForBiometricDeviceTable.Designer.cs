using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250422180857_UseFlagForBiometricDeviceTable")]
    public partial class UseFlagForBiometricDeviceTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_BiometricDevices_Readers_ReaderId",
                table: "BiometricDevices");

            migrationBuilder.DropIndex(
                name: "IX_BiometricDevices_ReaderId",
                table: "BiometricDevices");

            migrationBuilder.DropColumn(
                name: "ReaderId",
                table: "BiometricDevices");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "ReaderId",
                table: "BiometricDevices",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_BiometricDevices_ReaderId",
                table: "BiometricDevices",
                column: "ReaderId");

            migrationBuilder.AddForeignKey(
                name: "FK_BiometricDevices_Readers_ReaderId",
                table: "BiometricDevices",
                column: "ReaderId",
                principalTable: "Readers",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
