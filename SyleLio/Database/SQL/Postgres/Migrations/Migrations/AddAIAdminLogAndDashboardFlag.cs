/*
 * Up adds one column to each of two tables and Down drops the same two, so applying and then
 * reverting leaves the schema unchanged. The attributes tie the class to MainDatabaseContext and
 * its migration id, which EF Core uses to order and record the step.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260810204824_AddAIAdminLogAndDashboardFlag")]
    public partial class AddAIAdminLogAndDashboardFlag : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing administrator rows need a value, and
            // the default fills each with true.
            migrationBuilder.AddColumn<bool>(
                name: "ShowAIOnDashboard",
                table: "Administrators",
                type: "boolean",
                nullable: false,
                defaultValue: true);

            // Being nullable, existing activity rows simply hold null, so no default is needed.
            migrationBuilder.AddColumn<int>(
                name: "Source",
                table: "AdministrativeActivity",
                type: "integer",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting discards every stored flag, and reapplying Up resets all of them to true.
            migrationBuilder.DropColumn(
                name: "ShowAIOnDashboard",
                table: "Administrators");

            // Any recorded source values are lost here too.
            migrationBuilder.DropColumn(
                name: "Source",
                table: "AdministrativeActivity");
        }
    }
}
