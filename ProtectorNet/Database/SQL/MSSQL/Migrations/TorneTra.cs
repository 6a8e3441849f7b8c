/*
 * Ties this migration to MainDatabaseContext; the identifier's timestamp prefix sets its apply
 * order.
 */
namespace ProtectorNet.Database.SQL.MSSQL.Migrations;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(MainDatabaseContext))]
[Migration("20240301162449_TorneTra")]
public partial class TorneTra : Migration
{
    /// <summary>
    /// Does nothing; the class attributes supply the context and identifier.
    /// </summary>
    public TorneTra()
    {

    }
}
