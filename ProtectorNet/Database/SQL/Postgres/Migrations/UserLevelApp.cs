/*
 * Schema migration for the PostgreSQL main database context that adds an optional email to users
 * and creates two linked tables for mobile visitor access. The steps run in a fixed order: the
 * Users column first, then MobileCredentials, which hangs off Cards, then VisitorAccessLink, which
 * hangs off MobileCredentials, and finally an index on that last foreign key.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210212145853_UserLevelApp")]
    public partial class UserLevelApp : Migration
    {
        /// <summary>
        /// Applied by Entity Framework Core in the order written, so each referenced table already
        /// exists when a foreign key is declared against it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing user rows stay valid without a value; values longer than 60
            // characters are rejected by the column.
            migrationBuilder.AddColumn<string>(
                name: "Email",
                table: "Users",
                maxLength: 60,
                nullable: true);

            migrationBuilder.CreateTable(
                name: "MobileCredentials",
                columns: table => new
                {
                    CardId = table.Column<int>(nullable: false),
                    WorkAreaId = table.Column<string>(nullable: true),
                    IssuedOn = table.Column<DateTime>(nullable: true),
                    WorkDivisionId = table.Column<string>(nullable: true),
                    ActivatedOn = table.Column<DateTime>(nullable: true),
                    WorkAreaDescription = table.Column<string>(nullable: true),
                    RevokedOn = table.Column<DateTime>(nullable: true),
                    ServerIpAddress = table.Column<string>(nullable: true),
                    IsExpired = table.Column<bool>(nullable: false),
                    VisitorName = table.Column<string>(nullable: true),
                    VisitorInstitution = table.Column<string>(nullable: true),
                    CreatedOn = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // CardId is both the primary key and the foreign key to Cards, so each card
                    // can have at most one mobile credential and the key is supplied by the card
                    // rather than generated.
                    table.PrimaryKey("PK_MobileCredentials", x => x.CardId);
                    // Restrict makes the database refuse to delete a card while a mobile
                    // credential still references it.
                    table.ForeignKey(
                        name: "FK_MobileCredentials_Cards_CardId",
                        column: x => x.CardId,
                        principalTable: "Cards",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Must follow MobileCredentials because its foreign key points at that table's CardId.
            migrationBuilder.CreateTable(
                name: "VisitorAccessLink",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ExpirationDate = table.Column<DateTime>(nullable: true),
                    LastSeen = table.Column<DateTime>(nullable: true),
                    AccessControlId = table.Column<int>(nullable: false),
                    ZoneId = table.Column<int>(nullable: false),
                    TransactionCode = table.Column<Guid>(nullable: false),
                    MobileCredentialId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitorAccessLink", x => x.Id);
                    // Many links may share one credential; Restrict blocks deleting a credential
                    // that still has links.
                    table.ForeignKey(
                        name: "FK_VisitorAccessLink_MobileCredentials_MobileCredentialId",
                        column: x => x.MobileCredentialId,
                        principalTable: "MobileCredentials",
                        principalColumn: "CardId",
                        onDelete: ReferentialAction.Restrict);
                });

            // PostgreSQL does not index foreign key columns automatically, so this index supports
            // finding the links of a credential and checks made when credentials are deleted.
            migrationBuilder.CreateIndex(
                name: "IX_VisitorAccessLink_MobileCredentialId",
                table: "VisitorAccessLink",
                column: "MobileCredentialId");
        }
    }
}
