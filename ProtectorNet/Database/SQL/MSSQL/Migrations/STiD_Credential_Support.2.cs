/*
 * Adds four columns through an Entity Framework Core migration bound to MainDatabaseContext: a
 * nullable string column on Customers and three columns on Cards. Up adds them and Down drops the
 * same four, so the two methods must stay in step whenever a column is added or renamed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220506140950_STiD_Credential_Support")]
    public partial class STiD_Credential_Support : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Existing rows take null in each nullable column, but IsStidVisitorPass is non-nullable
        /// and needs defaultValue false so that existing cards get a value.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            /// Customers

            migrationBuilder.AddColumn<string>(
                name: "StidAccessToken",
                table: "Customers",
                nullable: true);

            /// Cards

            migrationBuilder.AddColumn<bool>(
                name: "IsStidVisitorPass",
                table: "Cards",
                nullable: false,
                defaultValue: false);

            // StidCardId and StidSiteId are nullable longs, so cards created before this migration
            // keep null.
            migrationBuilder.AddColumn<long>(
                name: "StidCardId",
                table: "Cards",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "StidSiteId",
                table: "Cards",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping each added column, and any values stored in those columns are
        /// lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            /// Customers

            migrationBuilder.DropColumn(
                name: "StidAccessToken",
                table: "Customers");

            /// Cards

            migrationBuilder.DropColumn(
                name: "IsStidVisitorPass",
                table: "Cards");

            migrationBuilder.DropColumn(
                name: "StidCardId",
                table: "Cards");

            // Every column dropped here must match one added in Up by name and table.
            migrationBuilder.DropColumn(
                name: "StidSiteId",
                table: "Cards");
        }
    }
}
