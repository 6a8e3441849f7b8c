/*
 * TryDequeueAsync may return null for the given time. MarkFailedAsync stores an error and a time
 * before which the item stays hidden.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public interface IScopedQueueRepository
{
    Task EnqueueAsync(ScopedQueueItem item, CancellationToken ct);
    Task<ScopedQueueItem?> TryDequeueAsync(DateTimeOffset now, CancellationToken ct);
    Task MarkDoneAsync(Guid queueItemId, CancellationToken ct);
    Task MarkFailedAsync(Guid queueItemId, string error, DateTimeOffset nextVisibleAt, CancellationToken ct);
}
