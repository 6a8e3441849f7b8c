using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20220202205843_Added Portrait Boolean for PhotoBadge Template")]
    public partial class AddedPortraitBooleanforPhotoBadgeTemplate : Migration
    {
    }
}
