/*
 * Rolls back this migration on PostgreSQL by dropping the VisitorAccessLink and MobileCredentials
 * tables and then removing the Email column from Users.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class UserLevelApp : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "VisitorAccessLink");

            migrationBuilder.DropTable(
                name: "MobileCredentials");

            // Dropping the column deletes every stored email value, so rolling back loses that
            // data.
            migrationBuilder.DropColumn(
                name: "Email",
                table: "Users");
        }
    }
}
