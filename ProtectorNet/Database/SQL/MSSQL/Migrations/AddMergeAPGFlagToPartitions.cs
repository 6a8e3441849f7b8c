/*
 * EF Core migration for MainDatabaseContext: Up adds the MergeAPGConflicts bit column to
 * Partitions, and Down drops it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230726165401_AddMergeAPGFlagToPartitions")]
    public partial class AddMergeAPGFlagToPartitions : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is NOT NULL, the false default gives existing rows a value so the
            // change succeeds on populated tables.
            migrationBuilder.AddColumn<bool>(
                name: "MergeAPGConflicts",
                table: "Partitions",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored flag values are lost, and rerunning Up resets every row to false.
            migrationBuilder.DropColumn(
                name: "MergeAPGConflicts",
                table: "Partitions");
        }
    }
}
