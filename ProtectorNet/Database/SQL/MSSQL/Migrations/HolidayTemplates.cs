/*
 * Up adds a nullable int column to Holidays and indexes it, and Down undoes both in reverse order,
 * under the identifier EF Core records to track applied migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240220023514_HolidayTemplates")]
    public partial class HolidayTemplates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in Holidays get NULL and no default value is needed.
            migrationBuilder.AddColumn<int>(
                name: "HolidayTemplate",
                table: "Holidays",
                type: "int",
                nullable: true);

            // Down must use this exact name to drop the index.
            migrationBuilder.CreateIndex(
                name: "IX_Holidays_HolidayTemplate",
                table: "Holidays",
                column: "HolidayTemplate");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because SQL Server will not drop a column that an index still covers.
            migrationBuilder.DropIndex(
                name: "IX_Holidays_HolidayTemplate",
                table: "Holidays");

            // Any stored template values are lost, and reapplying Up leaves them NULL.
            migrationBuilder.DropColumn(
                name: "HolidayTemplate",
                table: "Holidays");
        }
    }
}
