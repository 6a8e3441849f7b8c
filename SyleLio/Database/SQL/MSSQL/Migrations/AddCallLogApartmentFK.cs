/*
 * Up adds a nullable int ApartmentId column to CallLogs, indexes it and then binds it to
 * Apartments.Id, while Down removes the same three objects in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250722032614_AddCallLogApartmentFK")]
    public partial class AddCallLogApartmentFK : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in CallLogs get NULL and stay valid, and a log may still
            // have no apartment.
            migrationBuilder.AddColumn<int>(
                name: "ApartmentId",
                table: "CallLogs",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_CallLogs_ApartmentId",
                table: "CallLogs",
                column: "ApartmentId");

            // Restrict makes the database reject deleting an apartment that is still referenced,
            // rather than clearing or deleting its logs; rows holding NULL never block a delete.
            migrationBuilder.AddForeignKey(
                name: "FK_CallLogs_Apartments_ApartmentId",
                table: "CallLogs",
                column: "ApartmentId",
                principalTable: "Apartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key and index depend on the column, so both must go before DropColumn can
            // succeed.
            migrationBuilder.DropForeignKey(
                name: "FK_CallLogs_Apartments_ApartmentId",
                table: "CallLogs");

            migrationBuilder.DropIndex(
                name: "IX_CallLogs_ApartmentId",
                table: "CallLogs");

            migrationBuilder.DropColumn(
                name: "ApartmentId",
                table: "CallLogs");
        }
    }
}
