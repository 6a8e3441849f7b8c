using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyleLio.Db;

#nullable disable

namespace SyleLio.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250716133741_AddUserAudittoCustomerAndUserTable")]
    public partial class AddUserAudittoCustomerAndUserTable : Migration
    {
    }
}
