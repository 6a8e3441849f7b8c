/*
 * Adds six nullable columns to the ActionPlanTriggers table in Up and drops the same six in Down,
 * so reverting restores the table's earlier set of columns. The Entity Framework Core migrations
 * runner calls Up and Down, and the attributes on the class bind this step to MainDatabaseContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240427024851_WebTrigger")]
    public partial class WebTrigger : Migration
    {
        /// <summary>
        /// Every column is nullable, so no default value is needed and rows already in the table
        /// get NULL in each new column.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // nvarchar(max) sets no length limit on the stored text; the other text columns below
            // use the same type.
            migrationBuilder.AddColumn<string>(
                name: "WebAllowList",
                table: "ActionPlanTriggers",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WebAuthKey",
                table: "ActionPlanTriggers",
                type: "nvarchar(max)",
                nullable: true);

            // This is an int column, not text, and it stays NULL for existing rows until a value
            // is written.
            migrationBuilder.AddColumn<int>(
                name: "WebAuthType",
                table: "ActionPlanTriggers",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WebAuthValue",
                table: "ActionPlanTriggers",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "WebMethod",
                table: "ActionPlanTriggers",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "WebRoute",
                table: "ActionPlanTriggers",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <summary>
        /// Down removes exactly the columns Up added, and any values stored in them are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "WebAllowList",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebAuthKey",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebAuthType",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebAuthValue",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebMethod",
                table: "ActionPlanTriggers");

            migrationBuilder.DropColumn(
                name: "WebRoute",
                table: "ActionPlanTriggers");
        }
    }
}
