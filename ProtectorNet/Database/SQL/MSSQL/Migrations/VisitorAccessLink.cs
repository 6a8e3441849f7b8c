/*
 * EF Core migration that adds the VisitorAccessLink table, whose rows each point at a
 * MobileCredentials row, and drops the table again on rollback; Up creates the table with its key
 * and foreign key, then indexes the foreign key column.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore;
using System;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20201023152655_VisitorAccessLink")]
    public partial class VisitorAccessLink : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is a SQL Server identity seeded at 1 with step 1; only the two timestamps may be
            // null.
            migrationBuilder.CreateTable(
                name: "VisitorAccessLink",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CreateDateTime = table.Column<DateTime>(nullable: true),
                    LastUpdateDateTime = table.Column<DateTime>(nullable: true),
                    IsRemoved = table.Column<int>(nullable: false),
                    CredentialType = table.Column<int>(nullable: false),
                    AccessCode = table.Column<Guid>(nullable: false),
                    MobileCredentialId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitorAccessLink", x => x.Id);
                    // The link targets MobileCredentials.CardId, and Restrict blocks deleting a
                    // credential while any link still references it.
                    table.ForeignKey(
                        name: "FK_VisitorAccessLink_MobileCredentials_MobileCredentialId",
                        column: x => x.MobileCredentialId,
                        principalTable: "MobileCredentials",
                        principalColumn: "CardId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Indexing MobileCredentialId speeds finding links by credential and the reference
            // check when a credential is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_VisitorAccessLink_MobileCredentialId",
                table: "VisitorAccessLink",
                column: "MobileCredentialId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its key, foreign key and index, so no separate drops
            // are needed.
            migrationBuilder.DropTable(
                name: "VisitorAccessLink");
        }
    }
}
