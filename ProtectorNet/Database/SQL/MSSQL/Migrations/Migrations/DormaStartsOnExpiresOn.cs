/*
 * Adds two nullable datetime2 date columns, ExpiresOn and StartedOn, to the
 * EvoSaffireReaderAssignments table, and removes both again on rollback. Entity Framework Core
 * runs Up when applying this migration and Down when reverting it. The attributes tie it to
 * MainDatabaseContext and to its migration id, which sets where it falls in the migration order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260413165039_DormaStartsOnExpiresOn")]
    public partial class DormaStartsOnExpiresOn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column allows nulls, existing rows simply get NULL, so no default value
            // is needed.
            migrationBuilder.AddColumn<DateTime>(
                name: "ExpiresOn",
                table: "EvoSaffireReaderAssignments",
                type: "datetime2",
                nullable: true);

            // Nullable for the same reason as ExpiresOn.
            migrationBuilder.AddColumn<DateTime>(
                name: "StartedOn",
                table: "EvoSaffireReaderAssignments",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any dates stored in it, so a rollback loses that data.
            migrationBuilder.DropColumn(
                name: "ExpiresOn",
                table: "EvoSaffireReaderAssignments");

            // Down removes exactly the two columns that Up adds.
            migrationBuilder.DropColumn(
                name: "StartedOn",
                table: "EvoSaffireReaderAssignments");
        }
    }
}
