#pragma warning disable 1591

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20240118132528_EvoSaffireReaderAssignments")]
    public partial class EvoSaffireReaderAssignments : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}

#pragma warning restore 1591
