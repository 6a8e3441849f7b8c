#nullable disable warnings

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20240529185520_CardExpiry")]
    public partial class CardExpiry : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
