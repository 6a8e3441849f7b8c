/*
 * Entity Framework Core runs Up when this migration, tied to MainDatabaseContext by the DbContext
 * attribute, is applied and Down when it is reverted, with the Migration attribute's id setting
 * its place in the sequence.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    public partial class QRParameters : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, this and the next two columns need no value for existing customer
            // rows, which simply hold NULL afterwards.
            migrationBuilder.AddColumn<int>(
                name: "DefaultQRSiteCode",
                table: "Customers",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "QRCardNumberMax",
                table: "Customers",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "QRCardNumberMin",
                table: "Customers",
                type: "integer",
                nullable: true);

            // A non-nullable column must hold a value in every existing row when added, so
            // defaultValue 0 fills those rows.
            migrationBuilder.AddColumn<int>(
                name: "QREncoder",
                table: "Customers",
                type: "integer",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards the stored values, so running Up again restores NULL in the
            // nullable columns and 0 in QREncoder, not the earlier data.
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
