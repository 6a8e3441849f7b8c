/*
 * Attributes tie the migration to the main database context and its ordering ID; Up issues raw
 * SQL, while Down changes nothing.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20260525120000_MacAddressUppercase")]
    public partial class MacAddressUppercase : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The quoted identifiers keep PostgreSQL from folding the mixed-case names to
            // lowercase. With no WHERE clause every row is rewritten, NULL stays NULL, and
            // rerunning it changes nothing.
            migrationBuilder.Sql("UPDATE \"HardwarePanels\" SET \"PanelMacAddress\" = UPPER(\"PanelMacAddress\")");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No-op: lowercase cannot be restored safely.
        }
    }
}
