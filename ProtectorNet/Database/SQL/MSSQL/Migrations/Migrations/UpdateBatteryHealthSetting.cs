using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20260409205442_UpdateBatteryHealthSetting")]
    public partial class UpdateBatteryHealthSetting : Migration
    {
    }
}
