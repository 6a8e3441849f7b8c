/*
 * Converts each stored panel MAC address to uppercase with one raw SQL statement, with no schema
 * change; Down has no body because the original letter case is not kept anywhere.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260525120000_MacAddressUppercase")]
    public partial class MacAddressUppercase : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // With no WHERE clause every row is rewritten, and UPPER leaves NULL addresses NULL
            // and uppercase ones unchanged, so running this again gives the same result.
            migrationBuilder.Sql("UPDATE HardwarePanels SET PanelMacAddress = UPPER(PanelMacAddress)");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
