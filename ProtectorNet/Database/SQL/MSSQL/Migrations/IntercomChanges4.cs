/*
 * Up and Down are run by Entity Framework Core's migration runner against the context named in the
 * attributes, each applying its column steps in the order written.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250501040936_IntercomChanges4")]
    public partial class IntercomChanges4 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Forwarding lists that already exist get 0, because the column is required and this
            // default fills rows already present.
            migrationBuilder.AddColumn<int>(
                name: "RingDuration",
                table: "ForwardLists",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Dropping and then re-adding the column, rather than altering it, discards every
            // stored per-number ring duration.
            migrationBuilder.DropColumn(
                name: "RingDuration",
                table: "ForwardListNumber");

            migrationBuilder.AddColumn<int>(
                name: "RingDuration",
                table: "ForwardListNumber",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "RingDuration",
                table: "ForwardLists");

            // Like Up, Down rebuilds the per-number column, because int cannot be converted to time in place.
            migrationBuilder.DropColumn(
                name: "RingDuration",
                table: "ForwardListNumber");

            migrationBuilder.AddColumn<TimeSpan>(
                name: "RingDuration",
                table: "ForwardListNumber",
                type: "time",
                nullable: false,
                defaultValue: TimeSpan.Zero);
        }
    }
}
