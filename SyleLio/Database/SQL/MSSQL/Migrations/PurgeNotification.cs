/*
 * Entity Framework Core migration that adds three purge-notification columns to the Customers
 * table in Up and drops the same three columns in Down, so rolling back restores the earlier
 * schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220114180324_PurgeNotification")]
    public partial class PurgeNotification : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a value; the false default fills
            // them and leaves notifications off.
            migrationBuilder.AddColumn<bool>(
                name: "IsPurgeNotificationEnabled",
                table: "Customers",
                nullable: false,
                defaultValue: false);

            // This column and PurgeTime are nullable, so existing customers simply get no value.
            migrationBuilder.AddColumn<int>(
                name: "PurgeDay",
                table: "Customers",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "PurgeTime",
                table: "Customers",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards any stored purge settings, and reapplying Up restores only
        /// the false default.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsPurgeNotificationEnabled",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "PurgeDay",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "PurgeTime",
                table: "Customers");
        }
    }
}
