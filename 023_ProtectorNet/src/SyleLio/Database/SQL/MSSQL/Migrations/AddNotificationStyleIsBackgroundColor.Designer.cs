using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyleLio.Db;

#nullable disable

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250211160406_AddNotificationStyleIsBackgroundColor")]
    public partial class AddNotificationStyleIsBackgroundColor : Migration
    {
        public AddNotificationStyleIsBackgroundColor()
        {
        }
    }
}
