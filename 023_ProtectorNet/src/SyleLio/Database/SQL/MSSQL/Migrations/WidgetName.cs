using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(SyleLio.Db.MainDatabaseContext))]
    [Migration("20220510010636_WidgetName")]
    public partial class WidgetName : Migration
    {
        
    }
}
