using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SyleLio.Db;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240826210712_SaveTemplates")]
    public partial class SaveTemplates : Migration
    {
    }
}
