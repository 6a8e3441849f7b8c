/*
 * Up rekeys RoomAPGs on its RoomId and AccessPrivilegeId pair in place of a generated Id column,
 * and Down restores the Id key and RoomId index, with steps ordered so no key references a missing
 * column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class RoomAPGCompositeKey : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key must go first because it includes the Id column dropped below.
            migrationBuilder.DropPrimaryKey(
                name: "PK_RoomAPGs",
                table: "RoomAPGs");

            migrationBuilder.DropIndex(
                name: "IX_RoomAPGs_RoomId",
                table: "RoomAPGs");

            migrationBuilder.DropColumn(
                name: "Id",
                table: "RoomAPGs");

            // This fails if any existing room and privilege pair appears more than once, since the
            // new key forbids duplicates.
            migrationBuilder.AddPrimaryKey(
                name: "PK_RoomAPGs",
                table: "RoomAPGs",
                columns: new[] { "RoomId", "AccessPrivilegeId" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropPrimaryKey(
                name: "PK_RoomAPGs",
                table: "RoomAPGs");

            // The identity setting (seed 1, step 1) gives each row its own Id, so the key added
            // next stays unique.
            migrationBuilder.AddColumn<int>(
                name: "Id",
                table: "RoomAPGs",
                type: "int",
                nullable: false,
                defaultValue: 0)
                .Annotation("SqlServer:Identity", "1, 1");

            migrationBuilder.AddPrimaryKey(
                name: "PK_RoomAPGs",
                table: "RoomAPGs",
                column: "Id");

            // Recreated here because Up dropped it.
            migrationBuilder.CreateIndex(
                name: "IX_RoomAPGs_RoomId",
                table: "RoomAPGs",
                column: "RoomId");
        }
    }
}
