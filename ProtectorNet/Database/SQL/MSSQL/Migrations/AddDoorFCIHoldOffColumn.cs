/*
 * EF Core migration for the main database context: Up adds a nullable one-byte FirstCardInHoldOff
 * column to Doors, and Down drops it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240517134720_AddDoorFCIHoldOffColumn")]
    public partial class AddDoorFCIHoldOffColumn : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
             // Nullable, so existing door rows get NULL without a default; tinyint stores 0 to
             // 255.
             migrationBuilder.AddColumn<byte>(
                name: "FirstCardInHoldOff",
                table: "Doors",
                type: "tinyint",
                nullable: true);

        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
             // Dropping the column discards any stored hold-off values.
             migrationBuilder.DropColumn(
                name: "FirstCardInHoldOff",
                table: "Doors");
        }
    }
}
