/*
 * An Entity Framework Core migration that changes the AceVariables primary key from Key alone to
 * the pair Key and PartitionId, and Down restores the single-column key.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{ 
    using ProtectorNet.Db;

    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210629192018_AceVariablePK")]
    public partial class AceVariablePK : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old key must be dropped first because a table holds one primary key and the name
            // is reused.
            migrationBuilder.DropPrimaryKey(
                name: "PK_AceVariables",
                table: "AceVariables");

            // The same Key may now repeat across different PartitionId values.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AceVariables",
                table: "AceVariables",
                columns: new [] { "Key", "PartitionId" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropPrimaryKey(
                name: "PK_AceVariables",
                table: "AceVariables");

            // This fails if rows share a Key across partitions.
            migrationBuilder.AddPrimaryKey(
                name: "PK_AceVariables",
                table: "AceVariables",
                column: "Key");
        }
    }

}
