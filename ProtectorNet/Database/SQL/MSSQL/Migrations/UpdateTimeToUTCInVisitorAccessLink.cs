/*
 * Shifts every visitor access link's start and expiry time by the negated whole-hour part of the
 * machine's current UTC offset, using two SQL updates that run when the migration is applied.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240828133123_UpdateTimeToUTCInVisitorAccessLink")]
    public partial class UpdateTimeToUTCInVisitorAccessLink : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var localTimeZone = TimeZoneInfo.Local;
            // The offset is read once, for the moment the migration runs, so every row gets the
            // same shift whatever its own date.
            var offset = localTimeZone.GetUtcOffset(DateTime.Now);

            // With an offset of +02:00 the inserted value is -2, so 10:00 becomes 08:00; only the
            // Hours component of the offset is used.
            migrationBuilder.Sql($"UPDATE VisitorAccessLink SET StartedOn = DATEADD(hh,{-(offset.Hours)},StartedOn)");
            migrationBuilder.Sql($"UPDATE VisitorAccessLink SET ExpiresOn = DATEADD(hh,{-(offset.Hours)},ExpiresOn)");
        }

        /// <summary>
        /// Rolling back leaves the stored values in UTC.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
