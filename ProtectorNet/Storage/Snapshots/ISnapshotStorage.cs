/*
 * Where snapshot images (camera thumbnails and the snapshots taken for notifications) are kept, one
 * PNG per tenant and key.
 */
namespace ProtectorNet.Storage.Snapshots;

public interface ISnapshotStorage
{
    Task SaveAsync(Guid tenantId, SnapshotKey key, byte[] data);

    /// <summary>
    /// Null when no snapshot is stored under the key.
    /// </summary>
    Task<byte[]?> ReadAsync(Guid tenantId, SnapshotKey key, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid tenantId, SnapshotKey key);

    /// <summary>
    /// The bytes the tenant's stored snapshots take.
    /// </summary>
    Task<long> GetTenantUsageAsync(Guid tenantId, CancellationToken cancellationToken = default);
}
