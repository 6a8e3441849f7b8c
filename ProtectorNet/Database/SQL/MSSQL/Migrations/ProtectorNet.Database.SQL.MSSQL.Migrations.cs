/*
 * Up and Down are exact inverses on one nullable int column of UnknownRecordingServers, and the
 * attributes tie the migration to MainDatabaseContext under its migration id.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231015040717_AddUnknownServerExistingId")]
    public partial class AddUnknownServerExistingId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column can be added to a populated table with no default value,
            // and existing rows get NULL.
            migrationBuilder.AddColumn<int>(
                name: "ExistingId",
                table: "UnknownRecordingServers",
                type: "int",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting discards every stored ExistingId value, and they are not restored if Up is
            // applied again.
            migrationBuilder.DropColumn(
                name: "ExistingId",
                table: "UnknownRecordingServers");
        }
    }
}
