/*
 * The DbContext and Migration attributes let Entity Framework Core discover this migration for the
 * main context and order it by its timestamped id.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(ProtectorNet.Db.MainDatabaseContext))]
    [Migration("20240208143050_AddSnapshotFeatures")]
    public partial class AddSnapshotFeatures : Migration
{
    public AddSnapshotFeatures()
    {

    }
}
}
