using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200625185703_Add Alert database changes")]
    public partial class AddAlertdatabasechanges : Migration
    {
    }
}
