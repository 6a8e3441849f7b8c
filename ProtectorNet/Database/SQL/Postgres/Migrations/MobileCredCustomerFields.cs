/*
 * Entity Framework Core migration that adds two nullable columns, MCKey as binary data and
 * WebAddress as text, to the Customers table, and removes them again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20210331174925_MobileCredCustomerFields")]
    public partial class MobileCredCustomerFields : Migration
    {
        protected override void Up (MigrationBuilder migrationBuilder)
        {
            // Both columns are nullable, so existing Customers rows take null and the migration
            // needs no default value.
            migrationBuilder.AddColumn<byte[]>(
                name: "MCKey",
                table: "Customers",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WebAddress",
                table: "Customers",
                nullable: true);
        }

        protected override void Down (MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any values already stored in these columns.
            migrationBuilder.DropColumn(
                name: "MCKey",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "WebAddress",
                table: "Customers");
        }
    }
}
