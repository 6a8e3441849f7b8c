using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20260410133314_UpdateBatteryHealthSetting")]
    public partial class UpdateBatteryHealthSetting : Migration
    {
    }
}
