/*
 * Reloads the mesh topology (which locksets each gateway reaches) of one gateway or of all of a
 * tenant's gateways, from the vendor, into the lockset status store.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.IntegrationWorker.Status;

public interface ILocksetTopologyReloader
{
    Task<GatewayTopologySnapshot?> ReloadGatewayAsync(Guid tenantId, MainDatabaseContext db, LocksetIntegrationConfig config,
        string gatewayExternalId, IReadOnlyList<LocksetIntegrationDoor>? doors = null, CancellationToken ct = default);
    Task<IReadOnlyList<GatewayTopologySnapshot>> ReloadTenantAsync(Guid tenantId, MainDatabaseContext db,
        IReadOnlyList<LocksetIntegrationDoor>? doors = null, CancellationToken ct = default);
}
