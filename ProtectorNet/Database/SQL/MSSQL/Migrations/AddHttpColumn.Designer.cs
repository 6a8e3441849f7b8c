using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ProtectorNet.Db;

#region

using Microsoft.EntityFrameworkCore.Migrations;

#endregion

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20230314193915_AddHttpColumn")]
public partial class AddHttpColumn : Migration { }
