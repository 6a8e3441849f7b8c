/*
 * Adds a join table that links administrators to rule groups, so each administrator can belong to
 * many rule groups and each rule group can have many administrators.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class AddAlertdatabasechanges2 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "RuleGroupAdministrator",
                columns: table => new
                {
                    Administrator_Id = table.Column<long>(type: "bigint", nullable: false),
                    RuleGroup_Id = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key on both columns lets a given administrator and rule group
                    // pair appear only once.
                    table.PrimaryKey("PK_RuleGroupAdministrator", x => new { x.Administrator_Id, x.RuleGroup_Id });
                    // Deleting an administrator also deletes its link rows, so no link points at a
                    // missing administrator.
                    table.ForeignKey(
                        name: "FK_RuleGroupAdministrator_Administrators_Administrator_Id",
                        column: x => x.Administrator_Id,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a rule group likewise removes its links to administrators.
                    table.ForeignKey(
                        name: "FK_RuleGroupAdministrator_RuleGroups_RuleGroup_Id",
                        column: x => x.RuleGroup_Id,
                        principalTable: "RuleGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
