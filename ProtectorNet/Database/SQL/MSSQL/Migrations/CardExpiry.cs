/*
 * Adds three nullable columns, one to Partitions and two to Cards, and Down removes exactly those,
 * so the two methods must stay mirror images.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240529185520_CardExpiry")]
    public partial class CardExpiry : Migration
    {
        /// <summary>
        /// Because the new columns are nullable, they hold NULL in every existing row, so no
        /// default value is needed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "CardExpiryTime",
                table: "Partitions",
                type: "int",
                nullable: true);

            // datetime2 keeps no time zone offset, so code writing these timestamps must use one
            // consistent convention.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastAccessGranted",
                table: "Cards",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LastCardSwiped",
                table: "Cards",
                type: "datetime2",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards any values stored in them since Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CardExpiryTime",
                table: "Partitions");

            migrationBuilder.DropColumn(
                name: "LastAccessGranted",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "LastCardSwiped",
                table: "Cards");
        }
    }
}
