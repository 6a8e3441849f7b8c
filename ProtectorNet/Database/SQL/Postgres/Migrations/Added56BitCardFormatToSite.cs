/*
 * Entity Framework Core runs Up when this migration is applied and Down when it is reverted, and
 * the attributes bind it to MainDatabaseContext.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260114213907_Added56BitCardFormatToSite")]
    public partial class Added56BitCardFormatToSite : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 1, which lets a NOT NULL column be added to a populated table.
            migrationBuilder.AddColumn<int>(
                name: "CardFormat56Bit",
                table: "Sites",
                type: "integer",
                nullable: false,
                defaultValue: 1);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Stored values are lost, so reapplying Up resets every site to 1.
            migrationBuilder.DropColumn(
                name: "CardFormat56Bit",
                table: "Sites");
        }
    }
}
