/*
 * Declares an Entity Framework Core migration for MainDatabaseContext, identified by its Migration
 * attribute, with an empty constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(MainDatabaseContext))]
    [Migration("20220606153824_HealthIssues")]
    public partial class HealthIssues : Migration
    {
        /// <summary>
        /// The public parameterless constructor does nothing, so EF Core can create the migration
        /// through reflection.
        /// </summary>
        public HealthIssues()
        {
        }
    }
}
