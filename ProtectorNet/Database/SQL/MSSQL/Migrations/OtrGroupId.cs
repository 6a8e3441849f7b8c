/*
 * Up adds a nullable uniqueidentifier GroupId column to the floor and door one-time tables, and
 * Down drops both columns, so the two methods mirror each other.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230914162738_OtrGroupId")]
    public partial class OtrGroupId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows get NULL and need no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                table: "FloorOneTimeRunTimeZones",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                table: "DoorOneTimeRunTimeZones",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any group ids already stored, so a rollback loses that
            // data.
            migrationBuilder.DropColumn(
                name: "GroupId",
                table: "FloorOneTimeRunTimeZones");

            // This reverses the door column added in Up.
            migrationBuilder.DropColumn(
                name: "GroupId",
                table: "DoorOneTimeRunTimeZones");
        }
    }
}
