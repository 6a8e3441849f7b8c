/*
 * Keeps a tenant's notification snapshots within the customer's snapshot quota: when the stored
 * snapshots and the incoming bytes exceed the limit, the oldest snapshots are deleted, rows,
 * metadata and files, until they fit.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;

namespace ProtectorNet.Storage.Snapshots;

public class SnapshotSpaceManager
{
    private const int BatchSize = 100;

    private readonly ISnapshotStorage _snapshotStorage;
    private readonly ISnapshotQuota _snapshotQuota;
    private readonly ILogger<SnapshotSpaceManager> _logger;

    public SnapshotSpaceManager(ISnapshotStorage snapshotStorage, ISnapshotQuota snapshotQuota,
        ILogger<SnapshotSpaceManager> logger)
    {
        _snapshotStorage = snapshotStorage;
        _snapshotQuota = snapshotQuota;
        _logger = logger;
    }

    /// <summary>
    /// Makes room for incomingBytes more. The usage counted is the size of the snapshot rows, as the
    /// snapshot usage the administrator sees.
    /// </summary>
    public async Task EnforceQuotaAsync(MainDatabaseContext db, Guid tenantId, long incomingBytes = 0)
    {
        var customer = await db.Customers.FirstOrDefaultAsync();
        if (customer == null) return;

        var limit = _snapshotQuota.GetEffectiveLimit(customer);
        if (limit <= 0) return;

        var used = await db.CameraSnapshots.SumAsync(e => (long)e.Size);
        var excess = used + incomingBytes - limit;
        if (excess <= 0) return;

        long freed = 0;
        var removed = 0;
        while (freed < excess)
        {
            var oldest = await db.CameraSnapshots.OrderBy(e => e.Time).ThenBy(e => e.Id)
                .Select(e => new { e.Id, e.Size, e.NotificationId, e.CameraId, e.IntercomId })
                .Take(BatchSize).ToListAsync();
            if (oldest.Count == 0) break;

            // Oldest first, as many as cover what is still in excess.
            var count = 0;
            long batchBytes = 0;
            while (count < oldest.Count && freed + batchBytes < excess) batchBytes += oldest[count++].Size;
            var batch = oldest.Take(count).ToList();
            var ids = batch.Select(e => e.Id).ToList();

            await db.CameraSnapshotMetadata.Where(e => e.SnapshotId.HasValue && ids.Contains(e.SnapshotId.Value))
                .ExecuteDeleteAsync();
            await db.CameraSnapshots.Where(e => ids.Contains(e.Id)).ExecuteDeleteAsync();

            foreach (var snapshot in batch)
            {
                var key = snapshot.IntercomId.HasValue
                    ? SnapshotKey.ForNotificationIntercom(snapshot.NotificationId, snapshot.IntercomId)
                    : SnapshotKey.ForNotificationCamera(snapshot.NotificationId, snapshot.CameraId);
                try
                {
                    await _snapshotStorage.DeleteAsync(tenantId, key);
                }
                catch (Exception e)
                {
                    _logger.LogWarning(e, "Could not delete snapshot {SnapshotId} of tenant {TenantId}", snapshot.Id, tenantId);
                }

                freed += snapshot.Size;
            }

            removed += batch.Count;
        }

        _logger.LogInformation("Snapshot quota of tenant {TenantId}: {Removed} oldest snapshots ({Freed} bytes) purged to stay within {Limit} bytes",
            tenantId, removed, freed, limit);
    }
}
