using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[global::Microsoft.EntityFrameworkCore.Migrations.Migration("20260513165337_AddMapObjectsIntercomFK")]
public partial class AddMapObjectsIntercomFK : Migration
{
}
