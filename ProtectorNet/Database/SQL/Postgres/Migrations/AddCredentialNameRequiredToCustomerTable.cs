using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;
#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250714183516_AddCredentialNameRequiredToCustomerTable")]
    public partial class AddCredentialNameRequiredToCustomerTable : Migration
    {
    }
}
