/*
 * Entity Framework Core migration that adds a required boolean Portrait column to
 * PhotoBadgeTemplates and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220202205843_Added Portrait Boolean for PhotoBadge Template")]
    public partial class AddedPortraitBooleanforPhotoBadgeTemplate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows need the false default for it to
            // be added to a populated table.
            migrationBuilder.AddColumn<bool>(
                name: "Portrait",
                table: "PhotoBadgeTemplates",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards every stored Portrait value.
            migrationBuilder.DropColumn(
                name: "Portrait",
                table: "PhotoBadgeTemplates");
        }
    }
}
