/*
 * Moves ownership of ForwardLists rows from two optional columns, ApartmentId and IntercomInputId,
 * to one required PartitionId foreign key to Partitions, and rebuilds the
 * IntercomInput.ForwardListId index without uniqueness; Down reverses the schema. Each direction
 * removes foreign keys and indexes before the columns they cover, then adds columns, indexes and
 * keys in that order. Values in dropped columns are not carried over, so neither direction keeps
 * existing ownership links.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250620183639_AddForwardListPartitionId")]
    public partial class AddForwardListPartitionId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key must go before its index and column, because SQL Server refuses to drop a
            // column that a constraint or index still depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_ForwardLists_Apartments_ApartmentId",
                table: "ForwardLists");

            // Recreated at 48 without unique, so after Up several intercom inputs may reference
            // the same forward list.
            migrationBuilder.DropIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput");

            migrationBuilder.DropIndex(
                name: "IX_ForwardLists_ApartmentId",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "ApartmentId",
                table: "ForwardLists");

            // IntercomInputId has no index or key removed here, so it can be dropped directly.
            migrationBuilder.DropColumn(
                name: "IntercomInputId",
                table: "ForwardLists");

            // Existing rows receive 0, so the foreign key added at 58 needs a Partitions row with
            // Id 0 whenever ForwardLists already holds rows.
            migrationBuilder.AddColumn<int>(
                name: "PartitionId",
                table: "ForwardLists",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput",
                column: "ForwardListId");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardLists_PartitionId",
                table: "ForwardLists",
                column: "PartitionId");

            // Restrict blocks deleting a partition while any forward list still points to it.
            migrationBuilder.AddForeignKey(
                name: "FK_ForwardLists_Partitions_PartitionId",
                table: "ForwardLists",
                column: "PartitionId",
                principalTable: "Partitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is removed first so that PartitionId can be dropped at 82.
            migrationBuilder.DropForeignKey(
                name: "FK_ForwardLists_Partitions_PartitionId",
                table: "ForwardLists");

            migrationBuilder.DropIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput");

            migrationBuilder.DropIndex(
                name: "IX_ForwardLists_PartitionId",
                table: "ForwardLists");

            migrationBuilder.DropColumn(
                name: "PartitionId",
                table: "ForwardLists");

            // Restored columns are nullable and come back empty for every existing row.
            migrationBuilder.AddColumn<int>(
                name: "ApartmentId",
                table: "ForwardLists",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "IntercomInputId",
                table: "ForwardLists",
                type: "int",
                nullable: true);

            // Unique again, so this step fails if several intercom inputs came to share one
            // forward list while Up was in effect.
            migrationBuilder.CreateIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput",
                column: "ForwardListId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ForwardLists_ApartmentId",
                table: "ForwardLists",
                column: "ApartmentId");

            // Only ApartmentId regains a foreign key; IntercomInputId is restored as a plain
            // column.
            migrationBuilder.AddForeignKey(
                name: "FK_ForwardLists_Apartments_ApartmentId",
                table: "ForwardLists",
                column: "ApartmentId",
                principalTable: "Apartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
