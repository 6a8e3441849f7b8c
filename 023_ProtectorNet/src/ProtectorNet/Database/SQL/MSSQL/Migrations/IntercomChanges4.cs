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
                nullable: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "RingDuration",
                table: "ForwardLists");

            // Unlike Up, which rebuilds the per-number column, Down changes its type in place.
            migrationBuilder.AlterColumn<TimeSpan>(
                name: "RingDuration",
                table: "ForwardListNumber",
                type: "time",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");
        }
    }
}
