/*
 * Entity Framework Core runs Up to apply this schema change and Down to reverse it, so the two
 * must stay exact inverses.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20260114213751_Added56BitCardFormatToSite")]
    public partial class Added56BitCardFormatToSite : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default fills existing rows; SQL Server rejects a non-null column without one on
            // a table that already holds data.
            migrationBuilder.AddColumn<int>(
                name: "CardFormat56Bit",
                table: "Sites",
                type: "int",
                nullable: false,
                defaultValue: 1);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any per-site values set since Up ran are lost; reapplying the migration resets them
            // all to 1.
            migrationBuilder.DropColumn(
                name: "CardFormat56Bit",
                table: "Sites");
        }
    }
}
