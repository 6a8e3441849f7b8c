/*
 * Adds four int columns to the Customers table when applied and drops the same four when reverted,
 * so Up and Down mirror each other. The attributes bind this step to the main database context and
 * give it the ID that EF Core uses to order it and record it as applied.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20260804141139_QRParameters")]
    public partial class QRParameters : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing customer rows get NULL here rather than a site code.
            migrationBuilder.AddColumn<int>(
                name: "DefaultQRSiteCode",
                table: "Customers",
                type: "int",
                nullable: true);

            // Max and min are separate nullable columns, and nothing in this step relates one to
            // the other.
            migrationBuilder.AddColumn<int>(
                name: "QRCardNumberMax",
                table: "Customers",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "QRCardNumberMin",
                table: "Customers",
                type: "int",
                nullable: true);

            // A NOT NULL column added to a table that already has rows needs a default, so every
            // existing customer gets 0.
            migrationBuilder.AddColumn<int>(
                name: "QREncoder",
                table: "Customers",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them since Up ran.
            migrationBuilder.DropColumn(
                name: "DefaultQRSiteCode",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "QRCardNumberMax",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "QRCardNumberMin",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "QREncoder",
                table: "Customers");
        }
    }
}
