/*
 * Up adds a nullable int column to MapObjects, indexes it and makes it a foreign key to
 * Intercoms.Id; Down removes the same three objects in reverse order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260513165337_AddMapObjectsIntercomFK")]
    public partial class AddMapObjectsIntercomFK : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and need no default, and SQL Server does not
            // check a NULL value against the foreign key.
            migrationBuilder.AddColumn<int>(
                name: "IntercomId",
                table: "MapObjects",
                type: "int",
                nullable: true);

            // Speeds lookups by intercom, including the dependent-row search SQL Server makes when
            // an Intercoms row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_IntercomId",
                table: "MapObjects",
                column: "IntercomId");

            // Restrict rejects deleting an intercom while any map object still holds its Id, so
            // those rows must be unlinked first.
            migrationBuilder.AddForeignKey(
                name: "FK_MapObjects_Intercoms_IntercomId",
                table: "MapObjects",
                column: "IntercomId",
                principalTable: "Intercoms",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because SQL Server will not drop a column that a
            // constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_MapObjects_Intercoms_IntercomId",
                table: "MapObjects");

            migrationBuilder.DropIndex(
                name: "IX_MapObjects_IntercomId",
                table: "MapObjects");

            migrationBuilder.DropColumn(
                name: "IntercomId",
                table: "MapObjects");
        }
    }
}
