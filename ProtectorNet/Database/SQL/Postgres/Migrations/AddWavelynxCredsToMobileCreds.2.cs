using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ProtectorNet.Database.SQL.Postgres.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20250721180155_AddWavelynxCredsToMobileCreds")]
public partial class AddWavelynxCredsToMobileCreds : Microsoft.EntityFrameworkCore.Migrations.Migration { }
