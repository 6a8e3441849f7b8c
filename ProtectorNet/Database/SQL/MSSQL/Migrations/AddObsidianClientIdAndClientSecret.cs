/*
 * Entity Framework Core calls Up when applying this migration for MainDatabaseContext and Down
 * when reverting it, so the two methods must stay exact mirrors.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(MainDatabaseContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20220526184909_Add Obsidian ClientId And Client Secret")]
    public partial class AddObsidianClientIdAndClientSecret : Migration
    {
        /// <summary>
        /// Both columns are nullable, so existing Customers rows stay valid, holding NULL without
        /// any default value.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "ObsidianClientId",
                table: "Customers",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ObsidianClientSecret",
                table: "Customers",
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns deletes every value stored in them, and running Up again restores
        /// the columns empty.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ObsidianClientId",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "ObsidianClientSecret",
                table: "Customers");
        }
    }
}
