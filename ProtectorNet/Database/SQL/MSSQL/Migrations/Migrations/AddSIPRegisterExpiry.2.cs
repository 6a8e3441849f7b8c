using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260419220144_AddSIPRegisterExpiry")]
    public partial class AddSIPRegisterExpiry : Migration
    {
    }
}
