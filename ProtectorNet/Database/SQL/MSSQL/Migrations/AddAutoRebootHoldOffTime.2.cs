using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260116181859_AddAutoRebootHoldOffTime")]
    public partial class AddAutoRebootHoldOffTime : Migration
    {
    }
}
