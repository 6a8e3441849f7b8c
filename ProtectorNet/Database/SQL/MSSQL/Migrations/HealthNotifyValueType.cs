using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations {
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220613140056_HealthNotifyValueType")]
    public partial class HealthNotifyValueType : Migration {
    }
}
