/*
 * Steps run against a MainDatabaseContext: two checks and three kinds of migration run.
 * DatabaseMigrator chooses which run to perform from the results of the two checks.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL;

public interface IDatabaseMigratorOperations
{
    Task<bool> DatabaseExists(MainDatabaseContext db);
    Task<bool> NewMigrationTableExists(MainDatabaseContext db);
    Task RunCreateNewDatabase(MainDatabaseContext db);
    Task RunMigrateOldToNew(MainDatabaseContext db);
    Task RunIncrimentalMigrations(MainDatabaseContext db);
}
