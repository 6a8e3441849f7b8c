/*
 * Detaches ForwardItemLists from Users and gives each list an OwnerId column, with Down as the
 * mirror image of Up. Up drops the foreign key and then its index before adding the column. Down
 * removes the column, then rebuilds the index and the key. The UserId column itself stays in place
 * in both directions.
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
    [Migration("20250423202415_ForwardListChanges")]
    public partial class ForwardListChanges : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Once this key is gone, deleting a user no longer cascades to its lists, and UserId
            // values are no longer checked against Users.
            migrationBuilder.DropForeignKey(
                name: "FK_ForwardItemLists_Users_UserId",
                table: "ForwardItemLists");

            migrationBuilder.DropIndex(
                name: "IX_ForwardItemLists_UserId",
                table: "ForwardItemLists");

            // The column is non-nullable, so rows that already exist take the supplied default
            // when it is added.
            migrationBuilder.AddColumn<Guid>(
                name: "OwnerId",
                table: "ForwardItemLists",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping OwnerId discards the values it held, and a later Up cannot bring them back.
            migrationBuilder.DropColumn(
                name: "OwnerId",
                table: "ForwardItemLists");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardItemLists_UserId",
                table: "ForwardItemLists",
                column: "UserId");

            // Re-adding the key fails if any UserId no longer matches a Users row, such as one
            // whose user was deleted while the constraint was absent.
            migrationBuilder.AddForeignKey(
                name: "FK_ForwardItemLists_Users_UserId",
                table: "ForwardItemLists",
                column: "UserId",
                principalTable: "Users",
                principalColumn: "UserId",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
