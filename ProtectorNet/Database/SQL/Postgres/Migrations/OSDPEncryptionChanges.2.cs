using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

/// <inheritdoc />
[DbContext(typeof(MainDatabaseContext))]
[Migration("20241112160505_OSDPEncryptionChanges")]
public partial class OSDPEncryptionChanges : Migration
{
}
