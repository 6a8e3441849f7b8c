using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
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
