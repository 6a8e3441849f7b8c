/*
 * Brings a table's key, index and foreign key names in line with its new table name, using one
 * order of steps in both directions. Up and Down each drop the two foreign keys and the primary
 * key, rename the table, rename the UserId index, then add the primary key and foreign keys back
 * under names built from the current table name. Down is Up with every old and new name swapped,
 * so running Up and then Down leaves the schema as it began. Entity Framework Core finds this
 * class through its attributes, which tie it to MainDatabaseContext and give its migration id.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200629131856_Rename RuleGroupAdministrator to RuleGroupAdministrators")]
    public partial class RenameRuleGroupAdministratortoRuleGroupAdministrators : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrator_RuleGroup_GroupId",
                table: "RuleGroupAdministrator");

            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrator_ApplicationUser_UserId",
                table: "RuleGroupAdministrator");

            migrationBuilder.DropPrimaryKey(
                name: "PK_RuleGroupAdministrator",
                table: "RuleGroupAdministrator");

            // Renaming the table leaves constraint names unchanged, which is why the key and
            // foreign keys were dropped above and are recreated below with names that use the new
            // table name.
            migrationBuilder.RenameTable(
                name: "RuleGroupAdministrator",
                newName: "RuleGroupAdministrators");

            // This call must stay after RenameTable, because it names the table as
            // RuleGroupAdministrators.
            migrationBuilder.RenameIndex(
                name: "IX_RuleGroupAdministrator_UserId",
                table: "RuleGroupAdministrators",
                newName: "IX_RuleGroupAdministrators_UserId");

            // The key covers GroupId alone, so the table holds at most one row per rule group.
            migrationBuilder.AddPrimaryKey(
                name: "PK_RuleGroupAdministrators",
                table: "RuleGroupAdministrators",
                column: "GroupId");

            // With cascade, deleting a rule group also deletes its row here.
            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrators_RuleGroup_GroupId",
                table: "RuleGroupAdministrators",
                column: "GroupId",
                principalTable: "RuleGroup",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // With cascade, deleting an ApplicationUser also deletes every row here with that
            // UserId.
            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrators_ApplicationUser_UserId",
                table: "RuleGroupAdministrators",
                column: "UserId",
                principalTable: "ApplicationUser",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrators_RuleGroup_GroupId",
                table: "RuleGroupAdministrators");

            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrators_ApplicationUser_UserId",
                table: "RuleGroupAdministrators");

            migrationBuilder.DropPrimaryKey(
                name: "PK_RuleGroupAdministrators",
                table: "RuleGroupAdministrators");

            migrationBuilder.RenameTable(
                name: "RuleGroupAdministrators",
                newName: "RuleGroupAdministrator");

            // The index is found under the restored table name, because the table was renamed back
            // just above.
            migrationBuilder.RenameIndex(
                name: "IX_RuleGroupAdministrators_UserId",
                table: "RuleGroupAdministrator",
                newName: "IX_RuleGroupAdministrator_UserId");

            migrationBuilder.AddPrimaryKey(
                name: "PK_RuleGroupAdministrator",
                table: "RuleGroupAdministrator",
                column: "GroupId");

            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrator_RuleGroup_GroupId",
                table: "RuleGroupAdministrator",
                column: "GroupId",
                principalTable: "RuleGroup",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrator_ApplicationUser_UserId",
                table: "RuleGroupAdministrator",
                column: "UserId",
                principalTable: "ApplicationUser",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
