/*
 * Declares an EF Core migration for MainDatabaseContext, ordered among the other migrations by its
 * attribute identifier.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250716183537_AddStoredNotIndex")]
    public partial class AddStoredNotIndex : Migration
    {
        /// <summary>
        /// Adds nothing beyond the base Migration constructor; EF Core creates migrations through a
        /// parameterless constructor.
        /// </summary>
        public AddStoredNotIndex() : base()
        {

        }
    }
}
