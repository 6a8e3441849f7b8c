using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260419220410_AddSIPRegisterExpiry")]
    public partial class AddSIPRegisterExpiry : Migration
    {
    }
}
