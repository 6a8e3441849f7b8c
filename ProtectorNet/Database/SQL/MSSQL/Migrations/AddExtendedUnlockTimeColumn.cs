/*
 * Entity Framework Core runs Up when migrating forward and Down when rolling back, and finds this
 * step through its context and migration id attributes.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230307173654_AddExtendedUnlockTimeColumn")]
    public partial class AddExtendedUnlockTimeColumn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing door rows receive NULL, so no default value
            // is needed.
            migrationBuilder.AddColumn<int>(
                name: "ExtendedUnlockTime",
                table: "Doors",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any extended unlock times stored in the column are lost when it is dropped.
            migrationBuilder.DropColumn(
                name: "ExtendedUnlockTime",
                table: "Doors");
        }
    }
}
