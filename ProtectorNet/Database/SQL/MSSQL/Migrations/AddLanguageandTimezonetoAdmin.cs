/*
 * EF Core migration that adds three string columns to the Administrators table in Up and drops the
 * same three in Down. The two methods must stay in step when a column is added or renamed.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20200902151308_Add Language and Timezone to Admin")]
    public partial class AddLanguageandTimezonetoAdmin : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            const string DefaultLanguage = "en-US";
            // This is read when Up runs, so existing rows get the local time zone's standard name
            // of whichever machine applies the migration.
            var defaultTimezone = TimeZoneInfo.Local.StandardName;
            // This column is nullable and has no default, so existing rows are left NULL.
            migrationBuilder.AddColumn<string>(
                name: "DateTimeFormat",
                table: "Administrators",
                nullable: true);

            // A non-nullable column needs a default so that rows already present can be filled.
            migrationBuilder.AddColumn<string>(
                name: "Language",
                table: "Administrators",
                nullable: false,
                defaultValue: DefaultLanguage);

            migrationBuilder.AddColumn<string>(
                name: "Timezone",
                table: "Administrators",
                nullable: false,
                defaultValue: defaultTimezone);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DateTimeFormat",
                table: "Administrators");

            migrationBuilder.DropColumn(
                name: "Language",
                table: "Administrators");

            migrationBuilder.DropColumn(
                name: "Timezone",
                table: "Administrators");
        }
    }
}
