using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SyleLio.Db.MainDatabaseContext))]
    [Migration("20250715194328_AddShowUserEditFlagToCustomerTable")]
    public partial class AddShowUserEditFlagToCustomerTable : Migration
    {
    }
}
