#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class ForwardListChanges2 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
