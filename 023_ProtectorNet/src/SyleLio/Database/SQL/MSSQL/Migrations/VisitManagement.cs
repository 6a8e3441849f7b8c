using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    public partial class VisitManagement : Migration
    {
    }
}
