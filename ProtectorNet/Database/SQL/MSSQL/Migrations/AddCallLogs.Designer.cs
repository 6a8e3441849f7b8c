#pragma warning disable 1591

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20250510215509_AddCallLogs")]
    public partial class AddCallLogs : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
