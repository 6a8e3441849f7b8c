/*
 * EF Core migration that adds a required integer RetentionPeriod column to Protector.LogSummary
 * and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220112214740_RetentionPeriod")]
    public partial class RetentionPeriod : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 0 because the column is non-nullable; without a default, SQL
            // Server could not add it to a populated table.
            migrationBuilder.AddColumn<int>(
                name: "RetentionPeriod",
                schema: "Protector",
                table: "LogSummary",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored values, so reapplying Up resets every row to 0.
            migrationBuilder.DropColumn(
                name: "RetentionPeriod",
                schema: "Protector",
                table: "LogSummary");
        }
    }
}
