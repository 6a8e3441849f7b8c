/*
 * Declares an Entity Framework Core migration bound to the main database context by its
 * attribute-given identifier.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(Db.MainDatabaseContext))]
    [Migration("20200713130246_Change permission schema")]
    public partial class Changepermissionschema : Migration
    {
        /// <summary>
        /// Empty parameterless constructor, which Entity Framework Core uses to create the
        /// migration.
        /// </summary>
        public Changepermissionschema()
        {
        }
    }
}
