/*
 * EF Core finds this migration through its DbContext and Migration attributes, and orders it by
 * the id's timestamp prefix.
 */
namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
[Migration("20231025172100_AddCardMappingTable")]
public partial class AddCardMappingTable : Migration
{
    /// <summary>
    /// EF Core creates migration instances through a public parameterless constructor.
    /// </summary>
    public AddCardMappingTable()
    {
    }
}
