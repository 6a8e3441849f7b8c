/*
 * Defines an Entity Framework Core migration for MainDatabaseContext whose upgrade and downgrade
 * steps make no schema changes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20201221150755_APGExpiry")]
    public partial class APGExpiry : Migration
    {
        /// <summary>
        /// Empty, so applying this migration only records it in the migrations history.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Also empty, so reverting it leaves the schema unchanged.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
