using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TalsaTecDb = ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(TalsaTecDb.MainDatabaseContext))]
    [Migration("20260420141120_AddRecStorageMaxAge")]
    public partial class AddRecStorageMaxAge : Migration
    {
    }
}
