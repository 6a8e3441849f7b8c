/*
 * Adds three columns when EF Core applies this migration through Up, and Down drops the same three
 * when it is reverted. The attributes bind it to MainDatabaseContext and give it an id whose
 * leading timestamp sets its place in the migration order.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260224183707_AddPushToken_MobileCredentialCreatedOn")]
    public partial class AddPushToken_MobileCredentialCreatedOn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows that already exist are left with no value instead of needing one
            // made up.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedOn",
                table: "VisitorAccessLink",
                type: "timestamp with time zone",
                nullable: true);

            // A non-nullable column needs a default to fill existing rows, so every existing link
            // starts with Disabled false.
            migrationBuilder.AddColumn<bool>(
                name: "Disabled",
                table: "VisitorAccessLink",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Unbounded text, left null for administrators without a token.
            migrationBuilder.AddColumn<string>(
                name: "PushToken",
                table: "Administrators",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values, so reverting and then re-applying leaves CreatedOn
            // and PushToken null and Disabled false.
            migrationBuilder.DropColumn(
                name: "CreatedOn",
                table: "VisitorAccessLink");

            migrationBuilder.DropColumn(
                name: "Disabled",
                table: "VisitorAccessLink");

            migrationBuilder.DropColumn(
                name: "PushToken",
                table: "Administrators");
        }
    }
}
