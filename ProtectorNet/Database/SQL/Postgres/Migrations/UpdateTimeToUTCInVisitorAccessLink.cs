/*
 * Rewrites every VisitorAccessLink StartedOn and ExpiresOn value with two SQL updates that use the
 * time zone of the machine running the migration.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;
using System;

namespace ProtectorNet.Database.SQL.Postgres.Migrations;


[DbContext(typeof(MainDatabaseContext))]
[Migration("20240828135120_UpdateTimeToUTCInVisitorAccessLink")]
public partial class UpdateTimeToUTCInVisitorAccessLink : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Doubling single quotes keeps the zone name valid inside the SQL string literal below.
        var localTimeZone = (TimeZoneInfo.TryConvertWindowsIdToIanaId(TimeZoneInfo.Local.Id, out var ianaId) ? ianaId : TimeZoneInfo.Local.Id).Replace("'", "''");

        // Reads each value as wall time in that zone, then expresses it in UTC; false keeps the
        // statement inside the migration transaction.
        migrationBuilder.Sql($"UPDATE \"VisitorAccessLink\" SET \"StartedOn\" = \"StartedOn\" AT TIME ZONE '{localTimeZone}' AT TIME ZONE 'UTC'", false);
        migrationBuilder.Sql($"UPDATE \"VisitorAccessLink\" SET \"ExpiresOn\" = \"ExpiresOn\" AT TIME ZONE '{localTimeZone}' AT TIME ZONE 'UTC'", false);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
