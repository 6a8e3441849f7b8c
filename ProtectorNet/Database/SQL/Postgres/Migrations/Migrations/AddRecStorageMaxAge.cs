/*
 * Up and Down are a matched pair that Entity Framework applies to the PostgreSQL schema, one
 * adding and the other removing the MaxAge bigint column on RecordingStorage.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260420141254_AddRecStorageMaxAge")]
    public partial class AddRecStorageMaxAge : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the default of 0 is what fills it for rows already in
            // the table.
            migrationBuilder.AddColumn<long>(
                name: "MaxAge",
                table: "RecordingStorage",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored MaxAge value, and running Up again
            // restores only the default 0.
            migrationBuilder.DropColumn(
                name: "MaxAge",
                table: "RecordingStorage");
        }
    }
}
