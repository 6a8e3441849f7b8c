/*
 * Alters the SQL Server schema by adding a required CreatedOn timestamp to security groups and
 * switching three reader indexes between plain and unique forms. Up drops the indexes on the
 * elevator reader and door inside and outside reader columns, adds the column, then rebuilds the
 * indexes as unique ones that skip nulls. Down reverses this, restoring plain indexes and removing
 * the column.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
     /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20210625162806_SecurityGroupFields")]
    public partial class SecurityGroupFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropped first because the unique replacement below reuses this name.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // Rows already present get year 1 at midnight, since a non-null column needs a value
            // for them.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedOn",
                table: "SecurityGroups",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // The filter lets any number of elevators have no reader, while each non-null ReaderId
            // may appear on one row only; the build fails if current data already repeats a value.
            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators",
                column: "ReaderId",
                unique: true,
                filter: "[ReaderId] IS NOT NULL");

            // Same rule for inside readers on doors.
            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors",
                column: "InsideReaderId",
                unique: true,
                filter: "[InsideReaderId] IS NOT NULL");

            // Being a separate index, one reader id can still be inside on one door and outside on
            // another.
            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors",
                column: "OutsideReaderId",
                unique: true,
                filter: "[OutsideReaderId] IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Frees the names for the plain indexes created below.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // Any CreatedOn values stored since Up are lost.
            migrationBuilder.DropColumn(
                name: "CreatedOn",
                table: "SecurityGroups");

            // No unique flag or filter, so duplicate reader ids are allowed again.
            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors",
                column: "InsideReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors",
                column: "OutsideReaderId");
        }
    }
}
