/*
 * An EF Core migration that adds an optional string column LDAPForestFQDN to the Customers table
 * on upgrade and drops it on rollback.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20221019165420_LDAPForestFQDN")]
    public partial class LDAPForestFQDN : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing Customers rows need no default value.
            migrationBuilder.AddColumn<string>(
                name: "LDAPForestFQDN",
                table: "Customers",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any values stored in the column.
            migrationBuilder.DropColumn(
                name: "LDAPForestFQDN",
                table: "Customers");
        }
    }
}
