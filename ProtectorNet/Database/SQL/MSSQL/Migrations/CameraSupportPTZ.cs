/*
 * Adds a nullable SupportPTZ bit column to Cameras and fills it from each row's Abilities value;
 * Down drops the column and its values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240116213925_CameraSupportPTZ")]
    public partial class CameraSupportPTZ : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "SupportPTZ",
                table: "Cameras",
                type: "bit",
                nullable: true,
                defaultValue: 1);

            // Must follow AddColumn, which creates the column these updates write. Abilities of 3
            // gives 1 and 0 gives 0; rows matching neither statement keep what AddColumn left.
            migrationBuilder.Sql("UPDATE Cameras SET SupportPTZ = 1 WHERE Abilities > 0");
            migrationBuilder.Sql("UPDATE Cameras SET SupportPTZ = 0 WHERE Abilities = 0");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SupportPTZ",
                table: "Cameras");
        }
    }
}
