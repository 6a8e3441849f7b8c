using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyleLio.Db;

#nullable disable

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260118214044_AddCallNotification")]
    public partial class AddCallNotification : Migration
    {
    }
}
