using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250705205651_AddMobileCredPushToken")]
    public partial class AddMobileCredPushToken : Migration
    {
    }
}
