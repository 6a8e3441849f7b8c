using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SyleLio.Db;

#nullable disable

namespace SyleLio.Database.SQL.MSSQL.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20250620183639_AddForwardListPartitionId")]
public partial class AddForwardListPartitionId : Migration
{
}
