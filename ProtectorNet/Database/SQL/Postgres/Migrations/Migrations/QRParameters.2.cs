/*
 * Registers the migration with MainDatabaseContext; EF Core orders and records applied migrations
 * by its timestamped identifier.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260804194205_QRParameters")]
    public partial class QRParameters : Migration
    {
        /// <summary>
        /// EF Core creates migrations through a parameterless constructor.
        /// </summary>
        public QRParameters()
        {
        }
    }
}
