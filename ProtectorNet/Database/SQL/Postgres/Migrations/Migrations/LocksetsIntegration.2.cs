#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20260714135126_LocksetsIntegration")]
    public partial class LocksetsIntegration : Migration
    {
    }
}
