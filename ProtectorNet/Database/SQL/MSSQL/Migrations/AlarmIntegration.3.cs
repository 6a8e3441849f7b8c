using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable GlobalSuppressions

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    public partial class AlarmIntegration : Migration
    {

    }
}
