#pragma warning disable CA1814
#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
    using ProtectorNet.Db;

    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230726193136_AddMergeAPGFlagToPartitions")]
    public partial class AddMergeAPGFlagToPartitions : Migration
    {
    }
}
