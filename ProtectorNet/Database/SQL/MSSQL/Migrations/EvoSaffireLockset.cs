/*
 * Adds four nullable lock-setting columns to the Doors table when applied and drops them on
 * rollback; EF Core chooses Up or Down from the migration history recorded for
 * MainDatabaseContext.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240111213304_EvoSaffireLockset")]
    public partial class EvoSaffireLockset : Migration
    {
        /// <summary>
        /// Every column is nullable, so existing door rows simply get NULL and no default value is
        /// needed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "AutoRelockTime",
                table: "Doors",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "KeyCodeEnabled",
                table: "Doors",
                type: "bit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "OneTouchRelock",
                table: "Doors",
                type: "bit",
                nullable: true);

            // Volume is stored as unbounded text rather than a number, so any string the model
            // supplies is accepted.
            migrationBuilder.AddColumn<string>(
                name: "Volume",
                table: "Doors",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <summary>
        /// Drops exactly the four columns Up adds, so any settings stored in them are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AutoRelockTime",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "KeyCodeEnabled",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "OneTouchRelock",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "Volume",
                table: "Doors");
        }
    }
}
