#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20260317203049_ConvertExtensionToString")]
    public partial class ConvertExtensionToString : Migration
    {
    }
}
