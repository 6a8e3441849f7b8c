/*
 * Ties an Entity Framework Core model snapshot to MainDatabaseContext through the DbContext
 * attribute.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    partial class MainDatabaseContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Empty, so construction adds no state of its own.
        /// </summary>
        public MainDatabaseContextModelSnapshot()
        {
        }
    }
}
