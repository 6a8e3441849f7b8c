/*
 * Adds a nullable UniqueServerId column to Customers, stamps every existing row with one shared
 * GUID, and drops the column on Down.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230802143942_Add Unique Server Id to Customer Table")]
    public partial class AddUniqueServerIdtoCustomerTable : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "UniqueServerId",
                table: "Customers",
                type: "nvarchar(max)",
                nullable: true);

            // Generated once per Up run, so every existing row gets this same value, embedded as a
            // literal in the SQL.
            var uniqueGuid = System.Guid.NewGuid().ToString();
            // Does nothing when Customers is empty; false keeps the statement inside the migration
            // transaction.
            migrationBuilder.Sql($"IF Exists (Select 1 From Customers) BEGIN UPDATE Customers Set UniqueServerId = '{uniqueGuid}' END ",false);

        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "UniqueServerId",
                table: "Customers");
        }
    }
}
