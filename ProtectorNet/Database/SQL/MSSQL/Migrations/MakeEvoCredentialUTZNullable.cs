#pragma warning disable CS1591
#pragma warning disable CS8981
#pragma warning disable IDE0161

using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Database;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20240124215020_MakeEvoCredentialUTZNullable")]
    public partial class MakeEvoCredentialUTZNullable : Migration
    {
    }
}
