using Microsoft.EntityFrameworkCore.Migrations;

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    public partial class AddShowPanelsOnlineWidgetToDashboard : Migration
    {
    }
}
