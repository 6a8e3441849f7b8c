/*
 * Declares an EF Core migration as a partial class, bound to MainDatabaseContext and identified by
 * its timestamped name through attributes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260525120000_MacAddressUppercase")]
    public partial class MacAddressUppercase : Migration
    {
        /// <summary>
        /// EF Core creates migration classes through a public parameterless constructor, which this
        /// empty one provides.
        /// </summary>
        public MacAddressUppercase()
        {
        }
    }
}
