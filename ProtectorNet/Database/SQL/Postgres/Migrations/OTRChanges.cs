/*
 * Adds a nullable uuid GroupId column to the floor and door one-time run time zone tables in Up,
 * and drops both in Down so the change can be reverted.
 */
using Microsoft.EntityFrameworkCore;
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231108182204_OTRChanges")]
    public partial class OTRChanges : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows take null and no default value is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                table: "FloorOneTimeRunTimeZones",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                table: "DoorOneTimeRunTimeZones",
                type: "uuid",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored group identifiers, which rolling forward again does not
            // restore.
            migrationBuilder.DropColumn(
                name: "GroupId",
                table: "FloorOneTimeRunTimeZones");

             migrationBuilder.DropColumn(
                name: "GroupId",
                table: "DoorOneTimeRunTimeZones");
        }
    }
}
