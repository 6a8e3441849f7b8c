/*
 * Moves the database schema forward and back for one step: Up gives SecurityGroups a required
 * CreatedOn timestamp and rebuilds the three reader indexes on Elevators and Doors as filtered
 * indexes, and Down restores the unfiltered indexes and removes the column. In both directions
 * each index is dropped before it is created again under the same name.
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
    [Migration("20210625162806_SecurityGroupFields")]
    public partial class SecurityGroupFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // These indexes are dropped first because they are recreated below with the same names
            // but with a filter added.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // Because the column is not nullable, every existing SecurityGroups row gets this
            // default, which is the earliest DateTime value with Unspecified kind.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreatedOn",
                table: "SecurityGroups",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // The filter leaves rows with a NULL ReaderId out of the index, so elevators with no
            // reader add no entries.
            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators",
                column: "ReaderId",
                filter: "[ReaderId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors",
                column: "InsideReaderId",
                filter: "[InsideReaderId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors",
                column: "OutsideReaderId",
                filter: "[OutsideReaderId] IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The filtered indexes must be dropped before the unfiltered ones with the same names
            // can be created below.
            migrationBuilder.DropIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators");

            migrationBuilder.DropIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors");

            migrationBuilder.DropIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors");

            // This discards every stored CreatedOn value, and running Up again refills them with
            // the default.
            migrationBuilder.DropColumn(
                name: "CreatedOn",
                table: "SecurityGroups");

            // No filter is given here, so NULL reader values are indexed again as they were before
            // Up.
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
