/*
 * Up adds a nullable text column to SIPHost and Down drops it, so applying then reverting restores
 * the table's shape; the attributes bind the migration to MainDatabaseContext and fix its ordering
 * id.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260915211056_SIPHostCallerId")]
    public partial class SIPHostCallerId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows need no default value.
            migrationBuilder.AddColumn<string>(
                name: "CallerId",
                table: "SIPHost",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any caller IDs stored since Up ran.
            migrationBuilder.DropColumn(
                name: "CallerId",
                table: "SIPHost");
        }
    }
}
