using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260413165039_DormaStartsOnExpiresOn")]
    public partial class DormaStartsOnExpiresOn : Migration
    {
    }
}
