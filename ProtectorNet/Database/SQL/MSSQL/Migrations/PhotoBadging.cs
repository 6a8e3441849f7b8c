/*
 * Reverses the photo badging migration by dropping its four badge image and template tables.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class PhotoBadging : Migration
    {
        /// <summary>
        /// Runs when Entity Framework rolls this migration back, and deletes every row stored in
        /// these tables.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PhotoBadgeImages");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplateImage");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplateText");

            // PhotoBadgeTemplates is dropped last, after the other three tables.
            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplates");
        }
    }
}
