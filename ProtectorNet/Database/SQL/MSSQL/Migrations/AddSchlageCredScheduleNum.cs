/*
 * EF Core applies Up to add a nullable CredentialScheduleNumber text column to
 * SchlageLockCredentials, and Down to drop it again; the attributes bind the migration to
 * MainDatabaseContext and give it the identifier used to order migrations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20250609012920_AddSchlageCredScheduleNum")]
    public partial class AddSchlageCredScheduleNum : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default, so existing credential rows simply get
            // NULL.
            migrationBuilder.AddColumn<string>(
                name: "CredentialScheduleNumber",
                table: "SchlageLockCredentials",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes every stored schedule number along with the column.
            migrationBuilder.DropColumn(
                name: "CredentialScheduleNumber",
                table: "SchlageLockCredentials");
        }
    }
}
