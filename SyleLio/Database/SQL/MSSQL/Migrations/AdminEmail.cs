/*
 * EF Core migration that renames the Administrators table's Username column to EmailAddress, with
 * Down reversing the rename.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20210308165450_AdminEmail")]
    public partial class AdminEmail : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename rather than a drop and add keeps each stored value, so existing usernames
            // carry over as email addresses.
            migrationBuilder.RenameColumn(
                table: "Administrators",
                name: "Username",
                newName: "EmailAddress");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Mirrors Up exactly, so rolling back restores the earlier column name.
            migrationBuilder.RenameColumn(
                table: "Administrators",
                name: "EmailAddress",
                newName: "Username");
        }
    }
}
