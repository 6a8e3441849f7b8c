using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250905171950_AddNewNotificationTables")]
    public partial class AddNewNotificationTables : Migration
    {
    }
}
