using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250716133741_AddUserAudittoCustomerAndUserTable")]
    public partial class AddUserAudittoCustomerAndUserTable : Migration
    {
    }
}
