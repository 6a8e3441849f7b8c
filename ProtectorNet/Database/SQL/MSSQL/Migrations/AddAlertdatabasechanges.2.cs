namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using ProtectorNet.Db;

    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200625185703_Add Alert database changes")]
    public partial class AddAlertdatabasechanges : Migration
    {
    }
}
