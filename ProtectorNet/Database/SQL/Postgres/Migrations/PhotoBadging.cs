/*
 * Rolls back the photo badging schema by dropping four photo badge tables, with the templates
 * table dropped last.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class PhotoBadging : Migration
    {
        /// <summary>
        /// Entity Framework Core calls Down when this migration is reverted, such as when the
        /// database is updated to an earlier migration.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PhotoBadgeImages");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplateImage");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplateText");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplates");
        }
    }
}
