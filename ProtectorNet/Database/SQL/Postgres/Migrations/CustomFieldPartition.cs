/*
 * Adds an optional partition link to user description fields and can remove it again. Down undoes
 * Up's three steps in reverse order, and the constraint and index names they share must stay
 * identical for Down to find what Up created.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20250303170304_CustomFieldPartition")]
    public partial class CustomFieldPartition : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no value and simply have no partition after the
            // change.
            migrationBuilder.AddColumn<int>(
                name: "PartitionId",
                table: "UserDescriptionFields",
                type: "integer",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_UserDescriptionFields_PartitionId",
                table: "UserDescriptionFields",
                column: "PartitionId");

            // Restrict makes deleting a Partitions row fail while any field still points to it; a
            // null PartitionId is not checked against Partitions.
            migrationBuilder.AddForeignKey(
                name: "FK_UserDescriptionFields_Partitions_PartitionId",
                table: "UserDescriptionFields",
                column: "PartitionId",
                principalTable: "Partitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because it depends on the column that is dropped last.
            migrationBuilder.DropForeignKey(
                name: "FK_UserDescriptionFields_Partitions_PartitionId",
                table: "UserDescriptionFields");

            migrationBuilder.DropIndex(
                name: "IX_UserDescriptionFields_PartitionId",
                table: "UserDescriptionFields");

            migrationBuilder.DropColumn(
                name: "PartitionId",
                table: "UserDescriptionFields");
        }
    }
}
