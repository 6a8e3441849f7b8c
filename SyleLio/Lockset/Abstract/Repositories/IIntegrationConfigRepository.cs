/*
 * Persistence contract for lockset integration configs: lookups by site, by id or by customer
 * scope, plus listing, upsert, insert and delete.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.Abstract.Repositories;

public interface IIntegrationConfigRepository
{
    Task<LocksetIntegrationConfig?> GetBySiteIdAsync(Guid tenantId, string integrationKey, string externalSiteId, CancellationToken ct = default);

    /// <summary>
    /// The only method here that takes a database context from the caller.
    /// </summary>
    Task<LocksetIntegrationConfig?> GetByIdAsync(Guid tenantId, MainDatabaseContext db, string integrationKey, int id, CancellationToken ct = default);

    // SAAS caller - scope dışı sorgular
    Task<LocksetIntegrationConfig?> GetAsync(
        int customerId, int siteId, int partitionId, string integrationKey, CancellationToken ct = default);

    Task<IReadOnlyList<LocksetIntegrationConfig>> ListAsync(
        Guid   tenantId, string? integrationId, CancellationToken ct = default);

    /// <summary>
    /// UpsertAsync and InsertAsync both return the stored entity.
    /// </summary>
    Task<LocksetIntegrationConfig> UpsertAsync(Guid tenantId, 
        LocksetIntegrationConfig entity, CancellationToken ct = default);

    /// <summary>
    /// Deletes by id alone, with no tenant id, and reports the outcome as a bool.
    /// </summary>
    Task<bool> DeleteAsync(int id,  CancellationToken ct = default);

    Task<LocksetIntegrationConfig> InsertAsync(Guid tenantId, LocksetIntegrationConfig entity, CancellationToken ct = default);

}
