using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    /// <summary>
    /// Migration for adding background BLE setting to users table
    /// </summary>
    public partial class AddUserAllowBackgroundBLE : Migration
    {
    }
}
