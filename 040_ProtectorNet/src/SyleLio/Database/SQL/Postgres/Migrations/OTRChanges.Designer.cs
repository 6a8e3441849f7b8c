using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyleLio.Db;

#nullable disable

namespace SyleLio.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231108182204_OTRChanges")]
    public partial class OTRChanges : Migration
    {
    }
}
