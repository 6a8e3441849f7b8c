/*
 * Up adds the two visitor pass columns through raw PostgreSQL statements, and Down removes them
 * through the builder's column drops.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20241016174255_VisitorPassConfigurations")]
    public partial class VisitorPassConfigurations : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // IF NOT EXISTS lets this run without error where the column already exists; with no
            // NOT NULL or default, existing rows get NULL.
            migrationBuilder.Sql("ALTER TABLE \"MobileCredentials\" ADD COLUMN IF NOT EXISTS \"VisitorPassMaxDuration\" real");
            migrationBuilder.Sql("ALTER TABLE \"Doors\" ADD COLUMN IF NOT EXISTS \"DisableVisitorPass\" boolean");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The two drops touch separate tables, so their order does not matter.
            migrationBuilder.DropColumn(
                name: "VisitorPassMaxDuration",
                table: "MobileCredentials");

            migrationBuilder.DropColumn(
                name: "DisableVisitorPass",
                table: "Doors");
        }
    }
}
