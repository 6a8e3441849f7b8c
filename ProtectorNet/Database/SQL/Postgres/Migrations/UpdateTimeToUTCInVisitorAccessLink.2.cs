/*
 * Binds the migration class to MainDatabaseContext and gives it an id whose timestamp prefix sets
 * where EF Core applies it among the other migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240828135120_UpdateTimeToUTCInVisitorAccessLink")]
    public partial class UpdateTimeToUTCInVisitorAccessLink : Migration
    { 

        /// <summary>
        /// Empty, so creating the migration leaves all setup to the Migration base class.
        /// </summary>
        public UpdateTimeToUTCInVisitorAccessLink()
        {
            
        }
    }
}
