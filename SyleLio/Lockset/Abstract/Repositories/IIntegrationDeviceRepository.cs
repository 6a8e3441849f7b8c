/*
 * Persistence contract for the devices integrations report (gateways, locksets), keyed by config,
 * entity type and the outside service's id. UpsertAsync works in the caller's context and does not save.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.Abstract.Repositories;

public interface IIntegrationDeviceRepository
{
    Task<LocksetIntegrationDevice?> GetByExternalKeyAsync(Guid tenantId, int integrationConfigId, string entityType, string externalEntityId, CancellationToken ct = default);
    Task<List<LocksetIntegrationDevice>> ListAllLocksetDevicesByEntityTypeAsync(Guid tenantId, string entityType);
    Task<IReadOnlyList<LocksetIntegrationDevice>> ListByEntityTypeAsync(Guid tenantId, int integrationConfigId, string entityType, CancellationToken ct = default);
    Task<IReadOnlyList<LocksetIntegrationDevice>> ListByIntegrationConfigAsync(Guid tenantId, int integrationConfigId, CancellationToken ct = default);
    Task<IReadOnlyList<LocksetIntegrationDevice>> ListByLocalEntityAsync(Guid tenantId, string localEntityType, int localEntityId, CancellationToken ct = default);
    Task<bool> MarkAsMissingAsync(Guid tenantId, int id, CancellationToken ct = default);
    Task<LocksetIntegrationDevice> UpsertAsync(MainDatabaseContext db, Guid tenantId, LocksetIntegrationDevice entity, CancellationToken ct = default);
}
