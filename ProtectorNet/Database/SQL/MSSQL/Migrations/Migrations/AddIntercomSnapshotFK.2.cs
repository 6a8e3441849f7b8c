using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations
{
    /// <inheritdoc />
    public partial class AddIntercomSnapshotFK : Migration
    {
    }
}
