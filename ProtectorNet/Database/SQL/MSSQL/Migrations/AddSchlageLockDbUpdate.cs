/*
 * Ties this migration to MainDatabaseContext and gives it the identifier that Entity Framework
 * Core orders migrations by and records once applied.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20250601225806_AddSchlageLockDbUpdate")]
    public partial class AddSchlageLockDbUpdate : Migration
    {
        /// <summary>
        /// Entity Framework Core creates migrations by reflection, which needs a parameterless
        /// constructor; this one sets no state.
        /// </summary>
        public AddSchlageLockDbUpdate()
        {
        }
    }
}
