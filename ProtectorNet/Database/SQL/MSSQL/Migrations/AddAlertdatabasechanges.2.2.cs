/*
 * Applies a schema change with Entity Framework Core against the main database context. It removes
 * the link from Sources to Users, deletes the six ProtectorLicence seed rows with Id 1 to 6, and
 * re-creates the two foreign keys that point at Sources. Steps run in the order written, so
 * constraints that depend on a column are dropped before that column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200625185703_Add Alert database changes")]
    public partial class AddAlertdatabasechanges : Migration
    {
        /// <summary>
        /// Builds the forward migration; each builder call becomes one statement, executed in
        /// sequence.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropped here and re-added at the end under the same name, so Logs keeps its
            // reference to Sources afterwards.
            migrationBuilder.DropForeignKey(
                name: "FK_Logs_Sources_Source_Id",
                table: "Logs");

            migrationBuilder.DropForeignKey(
                name: "FK_Sources_Users_User_Id",
                table: "Sources");

            migrationBuilder.DropForeignKey(
                name: "FK_SourcesNotifications_Sources_Source_Id",
                table: "SourcesNotifications");

            // SQL Server refuses to drop a column that an index or foreign key still uses, so this
            // index and the foreign key above must go before User_Id is dropped.
            migrationBuilder.DropIndex(
                name: "IX_Sources_User_Id",
                table: "Sources");

            // Seed rows are removed one by one by primary key, for Id 1 through 6.
            migrationBuilder.DeleteData(
                table: "ProtectorLicence",
                keyColumn: "Id",
                keyValue: 1);

            migrationBuilder.DeleteData(
                table: "ProtectorLicence",
                keyColumn: "Id",
                keyValue: 2);

            migrationBuilder.DeleteData(
                table: "ProtectorLicence",
                keyColumn: "Id",
                keyValue: 3);

            migrationBuilder.DeleteData(
                table: "ProtectorLicence",
                keyColumn: "Id",
                keyValue: 4);

            migrationBuilder.DeleteData(
                table: "ProtectorLicence",
                keyColumn: "Id",
                keyValue: 5);

            migrationBuilder.DeleteData(
                table: "ProtectorLicence",
                keyColumn: "Id",
                keyValue: 6);

            migrationBuilder.DropColumn(
                name: "User_Id",
                table: "Sources");

            // With cascade, deleting a Sources row also deletes every Logs row whose Source_Id
            // matches it.
            migrationBuilder.AddForeignKey(
                name: "FK_Logs_Sources_Source_Id",
                table: "Logs",
                column: "Source_Id",
                principalTable: "Sources",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // The same cascade applies to SourcesNotifications, so removing a source clears its
            // notification rows too.
            migrationBuilder.AddForeignKey(
                name: "FK_SourcesNotifications_Sources_Source_Id",
                table: "SourcesNotifications",
                column: "Source_Id",
                principalTable: "Sources",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
