using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Database.SQL.MSSQL;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20231126010735_RecordingStorageDisable")]
    public partial class RecordingStorageDisable : Migration
    {
    }
}
