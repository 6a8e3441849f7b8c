/*
 * Adds four columns to the Customers table and removes them on rollback, as an Entity Framework
 * Core migration bound to MainDatabaseContext. Up adds two non-nullable long columns, one nullable
 * DateTime column and one non-nullable bool column, and Down drops the same four by name.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20221003202922_NotificationPurgeSettings")]
    public partial class NotificationPurgeSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column needs a default so that rows already in Customers get a value
            // when it is added; here each existing row gets 0.
            migrationBuilder.AddColumn<long>(
                name: "NotificationLimit",
                table: "Customers",
                nullable: false,
                defaultValue: 0L);

            migrationBuilder.AddColumn<long>(
                name: "NotificationPurgeBatch",
                table: "Customers",
                nullable: false,
                defaultValue: 0L);

            // Nullable with no default, so existing rows hold null in this column.
            migrationBuilder.AddColumn<DateTime>(
                name: "PurgeSetup",
                table: "Customers",
                nullable: true);

            // Existing rows get false here.
            migrationBuilder.AddColumn<bool>(
                name: "StorePurgedNotifications",
                table: "Customers",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards any values stored in it, and each name must match the one
            // added in Up exactly.
            migrationBuilder.DropColumn(
                name: "NotificationLimit",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "NotificationPurgeBatch",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "PurgeSetup",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "StorePurgedNotifications",
                table: "Customers");
        }
    }
}
