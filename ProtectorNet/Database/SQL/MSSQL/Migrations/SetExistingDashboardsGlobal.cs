/*
 * Registers with MainDatabaseContext under its timestamped id and runs one raw SQL update, so only
 * rows present when it is applied are affected.
 */
#region

using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#endregion
namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20231206211344_SetExistingDashboardsGlobal")]
public partial class SetExistingDashboardsGlobal : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Lacking a WHERE clause, already-global rows are rewritten too.
        migrationBuilder.Sql(
            "UPDATE DashboardLayouts SET IsGlobal = 1");
    }

    /// <summary>
    /// Earlier IsGlobal values are not kept, so they cannot be restored.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }

}
