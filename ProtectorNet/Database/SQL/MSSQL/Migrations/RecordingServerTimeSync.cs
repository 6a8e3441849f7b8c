/*
 * Adds two nullable settings columns to the CameraIntegrators table, EnableServerTimeSync (bit,
 * default true) and TimeSyncInterval (int, default 10); Down drops both, so reverting returns the
 * schema to its earlier shape.
 */
#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Migrations.Internal;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20230523005752_RecordingServerTimeSync")]
    public partial class RecordingServerTimeSync : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, readers of this column must handle null; the default supplies true
            // only when an insert omits it.
            migrationBuilder.AddColumn<bool>(
                name: "EnableServerTimeSync",
                table: "CameraIntegrators",
                type: "bit",
                nullable: true,
                defaultValue: true);

            // Inserts that omit this column get 10.
            migrationBuilder.AddColumn<int>(
                name: "TimeSyncInterval",
                table: "CameraIntegrators",
                type: "int",
                nullable: true,
                defaultValue: 10);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any stored sync settings.
            migrationBuilder.DropColumn(
                name: "EnableServerTimeSync",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "TimeSyncInterval",
                table: "CameraIntegrators");
        }
    }
}
