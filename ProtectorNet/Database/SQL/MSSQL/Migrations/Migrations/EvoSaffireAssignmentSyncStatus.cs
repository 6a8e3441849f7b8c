/*
 * Adds sync-tracking columns to EvoSaffireReaderAssignments and links each row to a card. Up first
 * narrows the two id columns to nvarchar(64) so they can become index keys, then adds the new
 * columns and indexes, and finally fills CardId from the Cards table. Down reverses this in the
 * opposite order: it drops the indexes before the columns they cover and only then widens the id
 * columns back to nvarchar(max).
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20261009220431_EvoSaffireAssignmentSyncStatus")]
    public partial class EvoSaffireAssignmentSyncStatus : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Narrowing must happen before the indexes are created, because SQL Server cannot use
            // an nvarchar(max) column as an index key. An existing value longer than 64 characters
            // makes this ALTER fail rather than be cut short.
            migrationBuilder.AlterColumn<string>(
                name: "KabaDeviceId",
                table: "EvoSaffireReaderAssignments",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "CredentialId",
                table: "EvoSaffireReaderAssignments",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // Left nullable because the backfill below only sets it where a matching card exists,
            // so unmatched rows keep null.
            migrationBuilder.AddColumn<int>(
                name: "CardId",
                table: "EvoSaffireReaderAssignments",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ConfirmedOn",
                table: "EvoSaffireReaderAssignments",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CorrelationId",
                table: "EvoSaffireReaderAssignments",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            // Non-null with default 0, so every existing row starts with RequestType 0.
            migrationBuilder.AddColumn<int>(
                name: "RequestType",
                table: "EvoSaffireReaderAssignments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<DateTime>(
                name: "RequestedOn",
                table: "EvoSaffireReaderAssignments",
                type: "datetime2",
                nullable: true);

            // Existing rows also get SyncStatus 0 through the default.
            migrationBuilder.AddColumn<int>(
                name: "SyncStatus",
                table: "EvoSaffireReaderAssignments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Only CorrelationId is indexed at its creation length. The other two indexes rely on
            // the narrowing done above.
            migrationBuilder.CreateIndex(
                name: "IX_EvoSaffireReaderAssignments_CorrelationId",
                table: "EvoSaffireReaderAssignments",
                column: "CorrelationId");

            migrationBuilder.CreateIndex(
                name: "IX_EvoSaffireReaderAssignments_CredentialId",
                table: "EvoSaffireReaderAssignments",
                column: "CredentialId");

            migrationBuilder.CreateIndex(
                name: "IX_EvoSaffireReaderAssignments_KabaDeviceId",
                table: "EvoSaffireReaderAssignments",
                column: "KabaDeviceId");

            // Runs last because it needs the CardId column and is helped by the CredentialId
            // index. A row with CredentialId 'X' gets the Id of a non-deleted card whose
            // KabaCredentialId is 'X'. Rows with a null CredentialId never match, because null =
            // null is not true. If several live cards share the id, SQL Server keeps one of them
            // without a defined choice.
            migrationBuilder.Sql(@"
                UPDATE a SET a.[CardId] = c.[Id]
                FROM [EvoSaffireReaderAssignments] AS a
                INNER JOIN [Cards] AS c ON c.[KabaCredentialId] = a.[CredentialId]
                WHERE c.[DeletedOn] IS NULL;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes go first, since widening their key columns to nvarchar(max) fails while
            // these indexes still exist.
            migrationBuilder.DropIndex(
                name: "IX_EvoSaffireReaderAssignments_CorrelationId",
                table: "EvoSaffireReaderAssignments");

            migrationBuilder.DropIndex(
                name: "IX_EvoSaffireReaderAssignments_CredentialId",
                table: "EvoSaffireReaderAssignments");

            migrationBuilder.DropIndex(
                name: "IX_EvoSaffireReaderAssignments_KabaDeviceId",
                table: "EvoSaffireReaderAssignments");

            // Dropping these columns discards the stored sync state. Running Up again restores
            // only CardId, through its backfill, while the other columns come back at their
            // defaults or null.
            migrationBuilder.DropColumn(
                name: "CardId",
                table: "EvoSaffireReaderAssignments");

            migrationBuilder.DropColumn(
                name: "ConfirmedOn",
                table: "EvoSaffireReaderAssignments");

            migrationBuilder.DropColumn(
                name: "CorrelationId",
                table: "EvoSaffireReaderAssignments");

            migrationBuilder.DropColumn(
                name: "RequestType",
                table: "EvoSaffireReaderAssignments");

            migrationBuilder.DropColumn(
                name: "RequestedOn",
                table: "EvoSaffireReaderAssignments");

            migrationBuilder.DropColumn(
                name: "SyncStatus",
                table: "EvoSaffireReaderAssignments");

            // Widening back to nvarchar(max) keeps every existing value, so this step cannot lose
            // data.
            migrationBuilder.AlterColumn<string>(
                name: "KabaDeviceId",
                table: "EvoSaffireReaderAssignments",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(64)",
                oldMaxLength: 64,
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "CredentialId",
                table: "EvoSaffireReaderAssignments",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(64)",
                oldMaxLength: 64,
                oldNullable: true);
        }
    }
}
