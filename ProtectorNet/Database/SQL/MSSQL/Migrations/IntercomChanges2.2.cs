/*
 * EF Core finds this migration through its attributes, which bind it to MainDatabaseContext and
 * give it the identifier that sets its order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250419043137_IntercomChanges2")]
    public partial class IntercomChanges2 : Migration
    {
        /// <summary>
        /// Parameterless, so EF Core can create the migration by reflection.
        /// </summary>
        public IntercomChanges2()
        {
        }
    }
}
