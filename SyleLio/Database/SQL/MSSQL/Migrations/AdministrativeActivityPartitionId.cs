using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20200905235546_AdministrativeActivity PartitionId")]
public partial class AdministrativeActivityPartitionId : Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
