/*
 * Entity Framework Core runs Up when applying this migration and Down when reverting it, matching
 * it to MainDatabaseContext and tracking it by the id in the Migration attribute. Up and Down
 * touch the same four tables, so a revert leaves the schema as it was before.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(MainDatabaseContext))]
    [Migration("20230311044447_CameraDeletedOn")]
    public partial class CameraDeletedOn : Migration
    {
        /// <summary>
        /// Each column is nullable, so existing rows stay valid and receive NULL without needing a
        /// default value.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // datetime2 is SQL Server's wider-range date type and matches the DateTime CLR type
            // given here.
            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedOn",
                table: "RecordingStorage",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedOn",
                table: "Cameras",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedOn",
                table: "CameraProfile",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedOn",
                table: "CameraIntegrators",
                type: "datetime2",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards every stored DeletedOn value, so rows marked deleted can
        /// no longer be told apart.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "RecordingStorage");

            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "Cameras");

            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "CameraProfile");

            migrationBuilder.DropColumn(
                name: "DeletedOn",
                table: "CameraIntegrators");
        }
    }
}
