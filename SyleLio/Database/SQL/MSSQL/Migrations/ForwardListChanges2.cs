/*
 * Reshapes the ForwardLists table and the link from IntercomInput to it, with Up applying the
 * change and Down restoring the earlier columns and index. Up drops the existing index on
 * IntercomInput.ForwardListId and recreates it under the same name as a unique index, so each
 * forward list can be referenced by at most one intercom input. Existing ForwardLists rows get
 * defaults for the new non-nullable columns and null for the new links. Down drops the foreign key
 * and indexes before the columns they cover. Name and Description come back empty, because their
 * dropped values are not kept.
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
    [Migration("20250425165629_ForwardListChanges2")]
    public partial class ForwardListChanges2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The index is dropped first because the unique replacement created further down
            // reuses this name, and two indexes on one table cannot share a name.
            migrationBuilder.DropIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput");

            migrationBuilder.DropColumn(
                name: "Description",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "Name",
                table: "ForwardLists");

            // Making IntercomId nullable allows a list to exist without an intercom, for example
            // one that is linked through ApartmentId instead.
            migrationBuilder.AlterColumn<int>(
                name: "IntercomId",
                table: "ForwardLists",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            migrationBuilder.AddColumn<int>(
                name: "ApartmentId",
                table: "ForwardLists",
                type: "int",
                nullable: true);

            // The default of 0 fills this non-nullable column for rows that already exist, so
            // adding it does not fail on a populated table.
            migrationBuilder.AddColumn<int>(
                name: "ForwardStrategy",
                table: "ForwardLists",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "IntercomInputId",
                table: "ForwardLists",
                type: "int",
                nullable: true);

            // Existing lists get a zero-length ring duration, and the same default is applied to
            // ForwardListNumber in the next step.
            migrationBuilder.AddColumn<TimeSpan>(
                name: "RingDuration",
                table: "ForwardLists",
                type: "time",
                nullable: false,
                defaultValue: new TimeSpan(0, 0, 0, 0, 0));

            migrationBuilder.AddColumn<TimeSpan>(
                name: "RingDuration",
                table: "ForwardListNumber",
                type: "time",
                nullable: false,
                defaultValue: new TimeSpan(0, 0, 0, 0, 0));

            // SQL Server refuses to build this unique index if two IntercomInput rows already hold
            // the same ForwardListId value, and this migration does nothing to remove such
            // duplicates first.
            migrationBuilder.CreateIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput",
                column: "ForwardListId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ForwardLists_ApartmentId",
                table: "ForwardLists",
                column: "ApartmentId");

            // With Restrict, deleting an apartment that a forward list still references is
            // rejected, so the lists must be removed or unlinked first.
            migrationBuilder.AddForeignKey(
                name: "FK_ForwardLists_Apartments_ApartmentId",
                table: "ForwardLists",
                column: "ApartmentId",
                principalTable: "Apartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first because the ApartmentId column and its index cannot
            // be removed while the key still depends on them.
            migrationBuilder.DropForeignKey(
                name: "FK_ForwardLists_Apartments_ApartmentId",
                table: "ForwardLists");

            migrationBuilder.DropIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput");

            migrationBuilder.DropIndex(
                name: "IX_ForwardLists_ApartmentId",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "ApartmentId",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "ForwardStrategy",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "IntercomInputId",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "RingDuration",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "RingDuration",
                table: "ForwardListNumber");

            // The default of 0 gives any rows that are null here a value, so the column can return
            // to non-nullable.
            migrationBuilder.AlterColumn<int>(
                name: "IntercomId",
                table: "ForwardLists",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "ForwardLists",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Name",
                table: "ForwardLists",
                type: "nvarchar(max)",
                nullable: true);

            // The index is recreated without the unique flag, which allows several intercom inputs
            // to share one forward list again.
            migrationBuilder.CreateIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput",
                column: "ForwardListId");
        }
    }
}
