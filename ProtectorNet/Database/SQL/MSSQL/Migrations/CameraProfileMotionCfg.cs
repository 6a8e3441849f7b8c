/*
 * An EF Core migration bound to MainDatabaseContext: Up adds two non-nullable int columns to
 * CameraProfile, and Down drops the same two, so that reverting leaves the table as it was before.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230524134546_CameraProfileMotionCfg")]
    public partial class CameraProfileMotionCfg : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default is needed with nullable false so that existing CameraProfile rows get 3;
            // SQL Server rejects adding a NOT NULL column without a default to a table that has
            // rows.
            migrationBuilder.AddColumn<int>(
                name: "PostMotionDuration",
                table: "CameraProfile",
                type: "int",
                nullable: false,
                defaultValue: 3);

            migrationBuilder.AddColumn<int>(
                name: "PreMotionDuration",
                table: "CameraProfile",
                type: "int",
                nullable: false,
                defaultValue: 3);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards every stored per-profile value, and applying Up again
            // resets them all to 3.
            migrationBuilder.DropColumn(
                name: "PostMotionDuration",
                table: "CameraProfile");

            migrationBuilder.DropColumn(
                name: "PreMotionDuration",
                table: "CameraProfile");
        }
    }
}
