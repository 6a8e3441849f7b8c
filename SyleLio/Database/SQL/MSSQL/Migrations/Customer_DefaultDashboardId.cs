/*
 * Entity Framework Core migration that moves the link between customers and dashboards from a
 * nullable CustomerEntityId column on Dashboards to a nullable DefaultDashboardId column on
 * Customers, and Down restores the earlier layout. Each direction first drops the foreign key and
 * index, then the column, then adds the new column, its unique index and its foreign key. Values
 * in a dropped column are not copied into the new one.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220509023949_Customer_DefaultDashboardId")]
    public partial class Customer_DefaultDashboardId : Migration
    {
        /// <summary>
        /// The foreign key and index must be dropped before their column, because SQL Server will
        /// not drop a column that a constraint or index still depends on.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Dashboards_Customers_CustomerEntityId",
                table: "Dashboards");

            migrationBuilder.DropIndex(
                name: "IX_Dashboards_CustomerEntityId",
                table: "Dashboards");

            migrationBuilder.DropColumn(
                name: "CustomerEntityId",
                table: "Dashboards");

            migrationBuilder.AddColumn<Guid>(
                name: "DefaultDashboardId",
                table: "Customers",
                type: "uniqueidentifier",
                nullable: true);

            // The filter leaves NULL rows out of the unique index, so any number of customers can
            // have no default dashboard while each dashboard is the default of at most one
            // customer.
            migrationBuilder.CreateIndex(
                name: "IX_Customers_DefaultDashboardId",
                table: "Customers",
                column: "DefaultDashboardId",
                unique: true,
                filter: "[DefaultDashboardId] IS NOT NULL");

            migrationBuilder.AddForeignKey(
                name: "FK_Customers_Dashboards_DefaultDashboardId",
                table: "Customers",
                column: "DefaultDashboardId",
                principalTable: "Dashboards",
                principalColumn: "Id");
        }

        /// <summary>
        /// This mirrors Up in reverse, so the schema returns to its earlier shape.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Customers_Dashboards_DefaultDashboardId",
                table: "Customers");

            migrationBuilder.DropIndex(
                name: "IX_Customers_DefaultDashboardId",
                table: "Customers");

            migrationBuilder.DropColumn(
                name: "DefaultDashboardId",
                table: "Customers");

            migrationBuilder.AddColumn<Guid>(
                name: "CustomerEntityId",
                table: "Dashboards",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Dashboards_CustomerEntityId",
                table: "Dashboards",
                column: "CustomerEntityId",
                unique: true,
                filter: "[CustomerEntityId] IS NOT NULL");

            // The foreign key is added last, once the column it constrains exists.
            migrationBuilder.AddForeignKey(
                name: "FK_Dashboards_Customers_CustomerEntityId",
                table: "Dashboards",
                column: "CustomerEntityId",
                principalTable: "Customers",
                principalColumn: "Id");
        }
    }
}
