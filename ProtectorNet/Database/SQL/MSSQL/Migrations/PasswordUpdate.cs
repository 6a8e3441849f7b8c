using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable
namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20250918190457_PasswordUpdate")]
    public partial class PasswordUpdate : Migration
    {
    }
}
