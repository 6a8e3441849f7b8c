namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using ProtectorNet.Db;

    /// <summary>
    /// Represents a migration for adding the FCI hold-off column to the Door table in the database.
    /// </summary>
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20240517134720_AddDoorFCIHoldOffColumn")]
    public partial class AddDoorFCIHoldOffColumn : Migration
    {
    }
}
