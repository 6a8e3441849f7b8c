using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20240828133123_UpdateTimeToUTCInVisitorAccessLink")]
public partial class UpdateTimeToUTCInVisitorAccessLink : Migration
{
}
