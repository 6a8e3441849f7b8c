using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20220414133715_Added Preset Holiday Type For Holidays")]
    /// <inheritdoc />
    public partial class AddedPresetHolidayTypeForHolidays : Migration
    {
    }
}
