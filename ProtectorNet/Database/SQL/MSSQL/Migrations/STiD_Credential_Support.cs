/*
 * Registers this migration with MainDatabaseContext under its timestamped id, which EF Core uses
 * to order it and record it in the migrations history.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;


namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220506140950_STiD_Credential_Support")]
	public partial class STiD_Credential_Support : Migration
    {
        /// <summary>
        /// Sets no state; EF Core creates the migration through this parameterless constructor.
        /// </summary>
        public STiD_Credential_Support()
        {
        }
    }
}
