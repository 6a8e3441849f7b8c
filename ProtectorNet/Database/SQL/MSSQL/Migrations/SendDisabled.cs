using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20240103144808_SendDisabled")]
    public partial class SendDisabled : Migration
    {
    }
}
