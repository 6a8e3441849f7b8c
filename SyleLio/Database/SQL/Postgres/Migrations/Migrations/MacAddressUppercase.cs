using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations;

[DbContext(typeof(global::ProtectorNet.Db.MainDatabaseContext))]
[Migration("20260525120000_MacAddressUppercase")]
public partial class MacAddressUppercase : Migration
{
}
