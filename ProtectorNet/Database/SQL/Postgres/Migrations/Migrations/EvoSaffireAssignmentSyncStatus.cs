using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20261009220544_EvoSaffireAssignmentSyncStatus")]
    public partial class EvoSaffireAssignmentSyncStatus : Migration
    {
    }
}
