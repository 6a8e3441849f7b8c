#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class NotificationPurgeSettings : Migration
    {
    }
}
