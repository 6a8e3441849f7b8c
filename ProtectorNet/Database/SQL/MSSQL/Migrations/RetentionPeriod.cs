/*
 * An Entity Framework Core migration for MainDatabaseContext that adds a nullable integer
 * RetentionPeriod column to NotificationRules in Up and drops it again in Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL.MSSQL.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20220112214740_RetentionPeriod")]
public partial class RetentionPeriod : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows need no default and hold null once the column exists.
        migrationBuilder.AddColumn<int>(
            name: "RetentionPeriod",
            table: "NotificationRules",
            nullable: true
        );
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards every stored retention value along with the column.
        migrationBuilder.DropColumn(
            name: "RetentionPeriod",
            table: "NotificationRules"
        );
    }
}
