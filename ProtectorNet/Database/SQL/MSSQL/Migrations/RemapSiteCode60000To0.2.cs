/*
 * Registers this partial class as an Entity Framework Core migration for MainDatabaseContext; its
 * ID's timestamp prefix orders it among migrations.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20201020192607_RemapSiteCode60000To0")]
    public partial class RemapSiteCode60000To0 : Migration
    {
        /// <summary>
        /// Adds nothing beyond the base Migration constructor.
        /// </summary>
        public RemapSiteCode60000To0()
        {
        }
    }
}
