using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations {

    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220616142147_AlarmZoneAttributes")]
    public partial class AlarmZoneAttributes : Migration {

    }
}
