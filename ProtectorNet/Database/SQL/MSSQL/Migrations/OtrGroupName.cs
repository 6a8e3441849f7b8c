/*
 * The DbContext and Migration attributes let EF Core find this class by reflection; the
 * identifier's timestamp prefix sets its order when migrations are sorted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230918164904_OtrGroupName")]
    public partial class OtrGroupName : Migration
    {
        /// <summary>
        /// EF Core creates migrations through their parameterless constructor, so it must stay
        /// public and without parameters.
        /// </summary>
        public OtrGroupName()
        {
        }
    }
}
