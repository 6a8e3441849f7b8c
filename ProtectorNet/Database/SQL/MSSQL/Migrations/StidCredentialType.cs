/*
 * Replaces the Cards table's boolean IsStidVisitorPass column with a nullable integer StidType
 * column, and Down reverses the swap; neither direction copies stored values across.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20220511165949_Stid Credential Type")]
    public partial class StidCredentialType : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing visitor-pass flags are discarded here, not converted into StidType.
            migrationBuilder.DropColumn(
                name: "IsStidVisitorPass",
                table: "Cards");

            // Nullable, so existing rows get null without needing a default.
            migrationBuilder.AddColumn<int>(
                name: "StidType",
                table: "Cards",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "StidType",
                table: "Cards");

            // Non-nullable with default false, so every existing row reads false after rollback.
            migrationBuilder.AddColumn<bool>(
                name: "IsStidVisitorPass",
                table: "Cards",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }
    }
}
