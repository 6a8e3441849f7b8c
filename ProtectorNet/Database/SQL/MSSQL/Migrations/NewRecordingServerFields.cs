/*
 * Changes the SQL Server schema in one reversible step: Up adds four columns across two tables and
 * Down drops exactly those four. The attributes bind the step to MainDatabaseContext under its
 * timestamped id, which orders it among that context's migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231014235959_NewRecordingServerFields")]
    public partial class NewRecordingServerFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column needs a value for rows that already exist, so the default
            // gives every stored server a count of 0.
            migrationBuilder.AddColumn<int>(
                name: "CameraCount",
                table: "UnknownRecordingServers",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing servers get false in this bit column, the same way as the count.
            migrationBuilder.AddColumn<bool>(
                name: "OutOfDate",
                table: "UnknownRecordingServers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The column is nullable, so it needs no default, and existing integrators keep NULL
            // until a time is written.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastFailedLogin",
                table: "CameraIntegrators",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LastLogin",
                table: "CameraIntegrators",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards the stored values, so running Up again restores only the defaults.
            migrationBuilder.DropColumn(
                name: "CameraCount",
                table: "UnknownRecordingServers");

            migrationBuilder.DropColumn(
                name: "OutOfDate",
                table: "UnknownRecordingServers");

            migrationBuilder.DropColumn(
                name: "LastFailedLogin",
                table: "CameraIntegrators");

            migrationBuilder.DropColumn(
                name: "LastLogin",
                table: "CameraIntegrators");
        }
    }
}
