using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20241016145552_VisitorPassConfigurations")]
    public partial class VisitorPassConfigurations : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
