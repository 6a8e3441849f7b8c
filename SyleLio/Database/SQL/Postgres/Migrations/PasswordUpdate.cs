#pragma warning disable SA1413
#pragma warning disable SA1649

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NpgsqlTypes;
using ProtectorNet.Db;

[DbContext( typeof( MainDatabaseContext ) )]
[Migration( "20250918203028_PasswordUpdate" )]
public partial class PasswordUpdate : Migration
{
}
