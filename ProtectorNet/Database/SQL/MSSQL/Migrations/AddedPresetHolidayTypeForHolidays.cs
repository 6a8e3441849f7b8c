/*
 * An Entity Framework Core migration for SQL Server that adds a nullable integer PresetHolidayType
 * column to Holidays and rebuilds the six self-referencing direction foreign keys on Maps (Above,
 * Below, East, North, South, West), each pointing from Maps back to Maps.Id. Up drops those keys,
 * adds the column, then re-creates the keys with an explicit Restrict delete action. Down drops
 * the same keys, removes the column and re-creates the keys with no delete action given. The
 * Migration attribute's id fixes this step's place in the ordered migration history, and the
 * DbContext attribute binds it to MainDatabaseContext.
 */
using System;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220414133715_Added Preset Holiday Type For Holidays")]
    public partial class AddedPresetHolidayTypeForHolidays : Migration
    {
        /// <summary>
        /// Runs when the database is migrated forward past this step, applying each operation in
        /// the order written.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each key has to be dropped before it can be re-added under the same name, since two
            // constraints with one name cannot exist on a table at once.
            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_AboveMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_BelowMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_EastMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_NorthMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_SouthMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_WestMapId",
                table: "Maps");

            // Nullable so rows already in Holidays need no value and simply hold NULL after the
            // column is added; a non-nullable column here would need a default value for those
            // rows.
            migrationBuilder.AddColumn<int>(
                name: "PresetHolidayType",
                table: "Holidays",
                type: "int",
                nullable: true);

            // With Restrict, deleting a map that another map names as its AboveMapId neighbour is
            // refused instead of being cascaded or nulled, so neighbour links must be cleared
            // before a referenced map is removed; the five keys below follow the same rule for
            // their own direction.
            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_AboveMapId",
                table: "Maps",
                column: "AboveMapId",
                principalTable: "Maps",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_BelowMapId",
                table: "Maps",
                column: "BelowMapId",
                principalTable: "Maps",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_EastMapId",
                table: "Maps",
                column: "EastMapId",
                principalTable: "Maps",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_NorthMapId",
                table: "Maps",
                column: "NorthMapId",
                principalTable: "Maps",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_SouthMapId",
                table: "Maps",
                column: "SouthMapId",
                principalTable: "Maps",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_WestMapId",
                table: "Maps",
                column: "WestMapId",
                principalTable: "Maps",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Undoes Up when migrating back past this step, in the same drop, column change, re-add
        /// order.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The keys are dropped again here so they can be rebuilt below without the Restrict
            // action Up gave them.
            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_AboveMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_BelowMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_EastMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_NorthMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_SouthMapId",
                table: "Maps");

            migrationBuilder.DropForeignKey(
                name: "FK_Maps_Maps_WestMapId",
                table: "Maps");

            // Dropping the column discards every PresetHolidayType value stored since Up ran;
            // migrating forward again brings the column back with NULL in every row.
            migrationBuilder.DropColumn(
                name: "PresetHolidayType",
                table: "Holidays");

            // No onDelete argument is passed, so the builder's default referential action applies
            // to this key and the five re-created after it.
            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_AboveMapId",
                table: "Maps",
                column: "AboveMapId",
                principalTable: "Maps",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_BelowMapId",
                table: "Maps",
                column: "BelowMapId",
                principalTable: "Maps",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_EastMapId",
                table: "Maps",
                column: "EastMapId",
                principalTable: "Maps",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_NorthMapId",
                table: "Maps",
                column: "NorthMapId",
                principalTable: "Maps",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_SouthMapId",
                table: "Maps",
                column: "SouthMapId",
                principalTable: "Maps",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Maps_Maps_WestMapId",
                table: "Maps",
                column: "WestMapId",
                principalTable: "Maps",
                principalColumn: "Id");
        }
    }
}
