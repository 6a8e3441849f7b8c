using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using SyleLio.Db;

#nullable disable

namespace SyleLio.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240529190141_CardExpiry")]
    public partial class CardExpiry : Migration
    {
    }
}
