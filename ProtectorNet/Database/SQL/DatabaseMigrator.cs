using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Database.SQL;

public class DatabaseMigrator : IDatabaseMigrator
{
    private readonly IDatabaseMigratorOperations _databaseMigratorOperations;
    private readonly ITenantDatabaseLocator      _dbLocator;
    private readonly ILogger<DatabaseMigrator>   _log;

    public DatabaseMigrator(IDatabaseMigratorOperations operations, ITenantDatabaseLocator dbLocator, ILogger<DatabaseMigrator> log)
    {
        _databaseMigratorOperations = operations;
        _dbLocator = dbLocator;
        _log = log;
    }

    /// <summary>
    /// Checks run in order: existence, then old schema, then pending migrations; a missing database
    /// never reaches the later checks.
    /// </summary>
    public async Task<MigrationMode> GetDatabaseStatus(Guid tenantId)
    {
        _log.LogInformation($"Getting database status for tenant {tenantId}");

        // Create a new database context for the tenant
        using MainDatabaseContext context = await _dbLocator.LocateDatabase(tenantId);

        // Check whether database exists
        bool exists = await _databaseMigratorOperations.DatabaseExists(context);

        if (!exists)
        {
            _log.LogInformation($"Database for tenant {tenantId} does not exist");
            return MigrationMode.FreshStart;
        }

        // Check if old database schema
        bool isOld = !await _databaseMigratorOperations.NewMigrationTableExists(context);

        if (isOld)
        {
            _log.LogInformation($"Database for tenant {tenantId} is old database schema");
            return MigrationMode.UpgradeOld;
        }

        // Check for pending migrations
        IEnumerable<string> pendingMigrations = await context.Database.GetPendingMigrationsAsync();

        // The pending list is enumerated twice here, once by Any and once by Count.
        if (pendingMigrations.Any())
        {
            _log.LogInformation($"Database for tenant {tenantId} is new schema but has {pendingMigrations.Count()} pending migrations");
            return MigrationMode.PendingNewMigrations;
        }

        _log.LogInformation($"Database for tenant {tenantId} is up to date");

        // Has no migrations
        return MigrationMode.NoneNeeded;

    }

    /// <summary>
    /// Opens its own context and GetDatabaseStatus opens a second one, so the status is read before
    /// this context does any work. Returns the status found before migrating.
    /// </summary>
    public async Task<MigrationMode> PerformMigration(Guid tenantId)
    {
        _log.LogInformation($"Performing database migration for tenant {tenantId}");

        // Create a new database context for the tenant
        using MainDatabaseContext context = await _dbLocator.LocateDatabase(tenantId);

        // Get database status
        MigrationMode dbStatus = await GetDatabaseStatus(tenantId);

        // Each mode runs exactly one operation; NoneNeeded only logs, and a value with no case is
        // skipped silently.
        switch (dbStatus)
        {
            // No migration needed
            case MigrationMode.NoneNeeded:
                _log.LogInformation($"No migrations to perform for {tenantId}");
                break;

            // Needs a new database created without migrating from old to new
            case MigrationMode.FreshStart:
                _log.LogInformation($"Performing fresh start migration for tenant {tenantId}");
                await _databaseMigratorOperations.RunCreateNewDatabase(context);
                break;

            // Needs to run pending migrations
            case MigrationMode.PendingNewMigrations:
                _log.LogInformation($"Performing new incrimental migrations for tenant  {tenantId}");
                await _databaseMigratorOperations.RunIncrimentalMigrations(context);
                break;

            // Needs to run an old to new migration
            case MigrationMode.UpgradeOld:
                _log.LogInformation($"Performing conversation of old schema to new for tenant {tenantId}");
                await _databaseMigratorOperations.RunMigrateOldToNew(context);
                break;
        }

        return dbStatus;
    }
}
