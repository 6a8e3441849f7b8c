using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using GuildId = System.UInt64;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;
namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240314151602_FixDashboardPermissions")]
    public partial class FixDashboardPermissions : Migration { }
}
