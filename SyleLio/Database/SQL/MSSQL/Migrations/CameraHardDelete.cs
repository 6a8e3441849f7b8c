/*
 * Up and Down mirror each other: Up adds the HardDelete column to Cameras and Down drops that same
 * column, so applying and then reverting leaves the table's shape as before.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230629132728_CameraHardDelete")]
    public partial class CameraHardDelete : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing camera rows get NULL instead of needing a default value; bit
            // is SQL Server's boolean type.
            migrationBuilder.AddColumn<bool>(
                name: "HardDelete",
                table: "Cameras",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any HardDelete values already stored are lost when the column is dropped.
            migrationBuilder.DropColumn(
                name: "HardDelete",
                table: "Cameras");
        }
    }
}
