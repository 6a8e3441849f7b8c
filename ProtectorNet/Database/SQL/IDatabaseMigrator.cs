/*
 * Contract for reading a tenant database's MigrationMode and for migrating it.
 */
namespace ProtectorNet.Database.SQL;

public interface IDatabaseMigrator
{
    Task<MigrationMode> GetDatabaseStatus(Guid tenantId);
    Task<MigrationMode> PerformMigration(Guid tenantId);
}
