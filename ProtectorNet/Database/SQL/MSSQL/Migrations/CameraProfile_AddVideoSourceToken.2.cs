#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20230418184702_CameraProfile_AddVideoSourceToken")]
    public partial class CameraProfile_AddVideoSourceToken : Migration
    {
    }
}
