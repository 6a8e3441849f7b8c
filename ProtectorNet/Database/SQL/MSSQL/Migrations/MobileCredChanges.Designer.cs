using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200916155331_MobileCredChanges")]
    public partial class MobileCredChanges : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Cards_MobileCredential_MobileId",
                table: "Cards");

            migrationBuilder.DropForeignKey(
                name: "FK_MobileCredential_Cards_CardId",
                table: "MobileCredential");

            migrationBuilder.DropIndex(
                name: "IX_Cards_MobileId",
                table: "Cards");

            migrationBuilder.DropPrimaryKey(
                name: "PK_MobileCredential",
                table: "MobileCredential");

            migrationBuilder.DropIndex(
                name: "IX_MobileCredential_CardId",
                table: "MobileCredential");

            migrationBuilder.DropColumn(
                name: "MobileId",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "Id",
                table: "MobileCredential");

            migrationBuilder.DropColumn(
                name: "AuthToken",
                table: "MobileCredential");

            migrationBuilder.DropColumn(
                name: "Name",
                table: "MobileCredential");

            migrationBuilder.RenameTable(
                name: "MobileCredential",
                newName: "MobileCredentials");

            migrationBuilder.AddColumn<string>(
                name: "AccessTokenId",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedOn",
                table: "MobileCredentials",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            migrationBuilder.AddColumn<string>(
                name: "DeviceId",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "DeviceType",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Language",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LastAccessGeneration",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LastRefreshGeneration",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RefreshTokenId",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "RegistrationExpiry",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RegistrationKey",
                table: "MobileCredentials",
                nullable: true);

            migrationBuilder.AddPrimaryKey(
                name: "PK_MobileCredentials",
                table: "MobileCredentials",
                column: "CardId");

            migrationBuilder.AddForeignKey(
                name: "FK_MobileCredentials_Cards_CardId",
                table: "MobileCredentials",
                column: "CardId",
                principalTable: "Cards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_MobileCredentials_Cards_CardId",
                table: "MobileCredentials");

            migrationBuilder.DropPrimaryKey(
                name: "PK_MobileCredentials",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "AccessTokenId",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "CreatedOn",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "DeviceId",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "DeviceType",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "Language",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "LastAccessGeneration",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "LastRefreshGeneration",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "RefreshTokenId",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "RegistrationExpiry",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "RegistrationKey",
                table: "MobileCredentials");

            migrationBuilder.RenameTable(
                name: "MobileCredentials",
                newName: "MobileCredential");

            migrationBuilder.AddColumn<int>(
                name: "MobileId",
                table: "Cards",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Id",
                table: "MobileCredential",
                type: "int",
                nullable: false,
                defaultValue: 0)
                .Annotation("SqlServer:Identity", "1, 1");

            migrationBuilder.AddColumn<string>(
                name: "AuthToken",
                table: "MobileCredential",
                type: "nvarchar(60)",
                maxLength: 60,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Name",
                table: "MobileCredential",
                type: "nvarchar(60)",
                maxLength: 60,
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddPrimaryKey(
                name: "PK_MobileCredential",
                table: "MobileCredential",
                column: "Id");

            migrationBuilder.CreateIndex(
                name: "IX_Cards_MobileId",
                table: "Cards",
                column: "MobileId",
                unique: true,
                filter: "[MobileId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_MobileCredential_CardId",
                table: "MobileCredential",
                column: "CardId");

            migrationBuilder.AddForeignKey(
                name: "FK_Cards_MobileCredential_MobileId",
                table: "Cards",
                column: "MobileId",
                principalTable: "MobileCredential",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_MobileCredential_Cards_CardId",
                table: "MobileCredential",
                column: "CardId",
                principalTable: "Cards",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
