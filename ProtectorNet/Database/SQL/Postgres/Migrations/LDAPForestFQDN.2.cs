using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20221019165420_LDAPForestFQDN")]
public partial class LDAPForestFQDN : Migration
{
}
