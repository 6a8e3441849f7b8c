using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260810204824_AddAIAdminLogAndDashboardFlag")]
    public partial class AddAIAdminLogAndDashboardFlag : Migration
    {
    }
}
