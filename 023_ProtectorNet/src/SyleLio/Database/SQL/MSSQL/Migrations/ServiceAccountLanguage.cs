using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using SyleLio.Db;

#nullable disable

namespace SyleLio.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20200909012853_ServiceAccountLanguage")]
    public partial class ServiceAccountLanguage : Migration
    {
    }
}
