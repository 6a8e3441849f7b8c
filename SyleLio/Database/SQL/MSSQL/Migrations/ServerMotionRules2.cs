namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using ProtectorNet.Db;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20230929180712_ServerMotionRules2")]
public partial class ServerMotionRules2 : Migration
{
}
