using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20221215150251_DoorDSRRelationshipChanges")]
    public partial class DoorDSRRelationshipChanges : Migration
    {
    }
}
