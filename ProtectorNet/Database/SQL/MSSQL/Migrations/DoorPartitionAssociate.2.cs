/*
 * Binds this EF Core migration to MainDatabaseContext under a fixed identifier, which EF Core uses
 * to find, order and record it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations {

    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230207155749_DoorPartitionAssociate")]
    public partial class DoorPartitionAssociate : Migration {
        /// <summary>
        /// Does nothing itself; construction relies on the implicit base Migration constructor.
        /// </summary>
        public DoorPartitionAssociate() {
        }
    }
}
