/*
 * Up adds a required integer RegisterExpiry column to SIPService, and Down removes it, so the two
 * steps undo each other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260419220144_AddSIPRegisterExpiry")]
    public partial class AddSIPRegisterExpiry : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column needs a default to fill rows already in the table, so each
            // existing SIPService row gets 60.
            migrationBuilder.AddColumn<int>(
                name: "RegisterExpiry",
                table: "SIPService",
                type: "int",
                nullable: false,
                defaultValue: 60);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored value, so running Up again resets all rows
            // to 60.
            migrationBuilder.DropColumn(
                name: "RegisterExpiry",
                table: "SIPService");
        }
    }
}
