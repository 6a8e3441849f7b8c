using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using SyleLio.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250714145013_AddCredentialNameRequiredToCustomerTable")]
    public partial class AddCredentialNameRequiredToCustomerTable : Migration
    {
    }
}
