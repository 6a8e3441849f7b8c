using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20261009220431_EvoSaffireAssignmentSyncStatus")]
    public partial class EvoSaffireAssignmentSyncStatus : Migration
    {
    }
}
