/*
 * Renames the join table linking administrators to rule groups from RuleGroupAdministrator to
 * RuleGroupAdministrators, and renames its keys and index to match. Up drops both foreign keys and
 * the composite primary key, renames the table and its rule-group index, then recreates the key
 * and both foreign keys under names that carry the new table name. Down runs the same steps with
 * the names swapped, returning the schema to its earlier shape. Both foreign keys use Restrict, so
 * the database rejects deleting an administrator or rule group that is still referenced here.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20200629131856_Rename RuleGroupAdministrator to RuleGroupAdministrators")]
    public partial class RenameRuleGroupAdministratortoRuleGroupAdministrators : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraints are dropped before the rename because their names embed the old
            // table name, and dropping them lets them be recreated under matching new names.
            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrator_Administrators_Administrator_Id",
                table: "RuleGroupAdministrator");

            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrator_RuleGroups_RuleGroup_Id",
                table: "RuleGroupAdministrator");

            // The primary key is dropped for the same reason, so that it can be re-added as
            // PK_RuleGroupAdministrators.
            migrationBuilder.DropPrimaryKey(
                name: "PK_RuleGroupAdministrator",
                table: "RuleGroupAdministrator");

            migrationBuilder.RenameTable(
                name: "RuleGroupAdministrator",
                newName: "RuleGroupAdministrators");

            // The table argument already uses the new name because the table rename has run by
            // this point.
            migrationBuilder.RenameIndex(
                name: "IX_RuleGroupAdministrator_RuleGroup_Id",
                table: "RuleGroupAdministrators",
                newName: "IX_RuleGroupAdministrators_RuleGroup_Id");

            // The composite key over both id columns allows each administrator and rule group pair
            // to appear only once.
            migrationBuilder.AddPrimaryKey(
                name: "PK_RuleGroupAdministrators",
                table: "RuleGroupAdministrators",
                columns: new[] { "Administrator_Id", "RuleGroup_Id" });

            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrators_Administrators_Administrator_Id",
                table: "RuleGroupAdministrators",
                column: "Administrator_Id",
                principalTable: "Administrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrators_RuleGroups_RuleGroup_Id",
                table: "RuleGroupAdministrators",
                column: "RuleGroup_Id",
                principalTable: "RuleGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// The steps mirror Up in the same order, with the old and new names exchanged.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrators_Administrators_Administrator_Id",
                table: "RuleGroupAdministrators");

            migrationBuilder.DropForeignKey(
                name: "FK_RuleGroupAdministrators_RuleGroups_RuleGroup_Id",
                table: "RuleGroupAdministrators");

            migrationBuilder.DropPrimaryKey(
                name: "PK_RuleGroupAdministrators",
                table: "RuleGroupAdministrators");

            migrationBuilder.RenameTable(
                name: "RuleGroupAdministrators",
                newName: "RuleGroupAdministrator");

            // The old table name is used here because the reverse rename above has already run.
            migrationBuilder.RenameIndex(
                name: "IX_RuleGroupAdministrators_RuleGroup_Id",
                table: "RuleGroupAdministrator",
                newName: "IX_RuleGroupAdministrator_RuleGroup_Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_RuleGroupAdministrator",
                table: "RuleGroupAdministrator",
                columns: new[] { "Administrator_Id", "RuleGroup_Id" });

            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrator_Administrators_Administrator_Id",
                table: "RuleGroupAdministrator",
                column: "Administrator_Id",
                principalTable: "Administrators",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_RuleGroupAdministrator_RuleGroups_RuleGroup_Id",
                table: "RuleGroupAdministrator",
                column: "RuleGroup_Id",
                principalTable: "RuleGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
