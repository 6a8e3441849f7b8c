/*
 * Schema migration for the main database context that adds six columns across the
 * NotificationRules, Customers and Administrators tables in Up, and removes the same six in Down.
 * Entity Framework Core applies it by its migration identifier, calling Up when moving the schema
 * forward and Down when rolling back.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220506162035_PurgeNotifications_AdminTime")]
    public partial class PurgeNotifications_AdminTime : Migration
    {
        /// <summary>
        /// Nullable columns are added without a default, so existing rows get null in them. Each
        /// non-nullable bool is given a false default so that rows already in the table satisfy the
        /// NOT NULL constraint when the column appears.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "RetentionPeriod",
                table: "NotificationRules",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsPurgeNotificationEnabled",
                table: "Customers",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "PurgeDay",
                table: "Customers",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "PurgeTime",
                table: "Customers",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "ShowPinToNonAdmin",
                table: "Customers",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "MilitaryTime",
                table: "Administrators",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// Drops exactly the columns Up added, so rolling back discards any values stored in them
        /// since the upgrade.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each drop stands alone, so their order here only mirrors Up and does not matter to
            // the result.
            migrationBuilder.DropColumn(
                name: "RetentionPeriod",
                table: "NotificationRules");

            migrationBuilder.DropColumn(
                name: "IsPurgeNotificationEnabled",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "PurgeDay",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "PurgeTime",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "ShowPinToNonAdmin",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "MilitaryTime",
                table: "Administrators");
        }
    }
}
