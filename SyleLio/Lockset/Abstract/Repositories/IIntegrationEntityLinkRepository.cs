/*
 * Persistence contract for the links between outside lock-system records and local doors and panels,
 * and for a config's outside site id. UpsertDoorLinkAsync works in the caller's context.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.Abstract.Repositories;

public interface IIntegrationEntityLinkRepository
{
    Task<string?> GetExternalSiteIdAsync(Guid tenantId, int customerId, int siteId, int partitionId, string integrationKey, CancellationToken ct = default);
    Task<int?> FindCoreDoorIdAsync(Guid tenantId, IntegrationKey integrationKey, ExternalRef locksetExternalId, CancellationToken ct);
    Task<int?> FindCorePanelIdAsync(Guid tenantId, IntegrationKey integrationKey, ExternalRef gatewayExternalId, CancellationToken ct);
    Task UpsertDoorLinkAsync(MainDatabaseContext db, LocksetIntegrationDevice localDevice, int coreDoorId, CancellationToken ct);
    Task UpsertExternalSiteIdAsync(Guid tenantId, int customerId, int siteId, int partitionId, string integrationKey, string externalSiteId, CancellationToken ct = default);
    Task UpsertPanelLinkAsync(Guid tenantId, IntegrationKey integrationKey, ExternalRef gatewayExternalId, int corePanelId, CancellationToken ct);
}
