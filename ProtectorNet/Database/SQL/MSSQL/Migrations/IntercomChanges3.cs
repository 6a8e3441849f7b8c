/*
 * Changes the schema in two directions: Up applies the new columns and removes one, and Down
 * undoes each step so that rolling back leaves the earlier table layout. The DbContext and
 * Migration attributes bind this class to MainDatabaseContext and give it the identifier EF Core
 * uses to order and record applied migrations.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250501024331_IntercomChanges3")]
    public partial class IntercomChanges3 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes its stored values, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "RingDuration",
                table: "ForwardLists");

            // Because the column is non-null, existing intercom rows are filled with 0.
            migrationBuilder.AddColumn<int>(
                name: "Extension",
                table: "Intercoms",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Being nullable, it leaves existing intercoms at NULL, so no default is needed.
            migrationBuilder.AddColumn<string>(
                name: "Secret",
                table: "Intercoms",
                type: "nvarchar(max)",
                nullable: true);

            // Existing forwarding-list rows are filled with 0, matching the intercom column.
            migrationBuilder.AddColumn<int>(
                name: "Extension",
                table: "ForwardLists",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing assignments get NULL here.
            migrationBuilder.AddColumn<string>(
                name: "ThirdPartyId",
                table: "ApartmentAssignment",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes any data written to these four columns.
            migrationBuilder.DropColumn(
                name: "Extension",
                table: "Intercoms");

            migrationBuilder.DropColumn(
                name: "Secret",
                table: "Intercoms");

            migrationBuilder.DropColumn(
                name: "Extension",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "ThirdPartyId",
                table: "ApartmentAssignment");

            // The column comes back as non-null with a zero duration on every row, not the values
            // that were dropped.
            migrationBuilder.AddColumn<TimeSpan>(
                name: "RingDuration",
                table: "ForwardLists",
                type: "time",
                nullable: false,
                defaultValue: new TimeSpan(0, 0, 0, 0, 0));
        }
    }
}
