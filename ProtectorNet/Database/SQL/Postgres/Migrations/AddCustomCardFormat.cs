using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20251106202256_AddCustomCardFormat")]
    public partial class AddCustomCardFormat : Migration {
    }
}
