/*
 * Declares an EF Core migration for MainDatabaseContext, found through its attributes and applied
 * in order of its timestamped id.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260114213751_Added56BitCardFormatToSite")]
    public partial class Added56BitCardFormatToSite : Migration
    {
        /// <summary>
        /// Parameterless, as EF Core needs to create migrations.
        /// </summary>
        public Added56BitCardFormatToSite()
        {
        }
    }
}
