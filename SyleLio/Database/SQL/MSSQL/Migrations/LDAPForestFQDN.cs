/*
 * Entity Framework Core migration that adds a nullable string column LDAPForestFQDN to the
 * Customers table; Down drops it again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20221019163404_LDAPForestFQDN")]
    public partial class LDAPForestFQDN : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Customers rows stay valid without a value.
            migrationBuilder.AddColumn<string>(
                name: "LDAPForestFQDN",
                table: "Customers",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it.
            migrationBuilder.DropColumn(
                name: "LDAPForestFQDN",
                table: "Customers");
        }
    }
}
