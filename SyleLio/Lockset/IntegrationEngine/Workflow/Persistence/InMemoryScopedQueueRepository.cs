/*
 * In-memory queue that hands out at most one item per scope key at a time. A dequeue claims the
 * item's scope in _scopeLocks. Only MarkDoneAsync or MarkFailedAsync release that claim, so one of
 * them must follow every dequeue. A failed item returns to pending with a later visibility time
 * and is picked up again when that time passes.
 */
using ProtectorNet.Lockset.Abstract;
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public class InMemoryScopedQueueRepository : IScopedQueueRepository
{
    private readonly ConcurrentDictionary<Guid, ScopedQueueItem> _items = new();
    /// <summary>
    /// Scope key to the id of the item holding it, compared case-insensitively.
    /// </summary>
    private readonly ConcurrentDictionary<string, Guid> _scopeLocks = new(StringComparer.OrdinalIgnoreCase);

    public Task EnqueueAsync(ScopedQueueItem item, CancellationToken ct)
    {
        _items[item.Id] = item;
        return Task.CompletedTask;
    }

    public Task<ScopedQueueItem?> TryDequeueAsync(DateTimeOffset now, CancellationToken ct)
    {
        var candidate = _items.Values
            .Where(x => x.Status == QueueItemStatus.Pending && x.VisibleAt <= now)
            .OrderBy(x => x.VisibleAt)
            .FirstOrDefault();

        if (candidate is null) return Task.FromResult<ScopedQueueItem?>(null);
        // Only the earliest visible item is tried. For example, if item A is visible at 10:00
        // under a held scope X and item B is visible at 10:01 under scope Y, the call returns null
        // until X is released.
        if (!_scopeLocks.TryAdd(candidate.ScopeKey, candidate.Id)) return Task.FromResult<ScopedQueueItem?>(null);

        // Attempt counts dequeues, so an item's first run carries 1.
        var dequeued = candidate with
        {
            Status = QueueItemStatus.Processing,
            DequeuedAt = now,
            Attempt = candidate.Attempt + 1
        };

        if (!_items.TryUpdate(candidate.Id, dequeued, candidate))
        {
            _scopeLocks.TryRemove(candidate.ScopeKey, out _);
            return Task.FromResult<ScopedQueueItem?>(null);
        }
        return Task.FromResult<ScopedQueueItem?>(dequeued);
    }

    public Task MarkDoneAsync(Guid queueItemId, CancellationToken ct)
    {
        if (_items.TryGetValue(queueItemId, out var item))
        {
            _items[queueItemId] = item with { Status = QueueItemStatus.Done };
            _scopeLocks.TryRemove(item.ScopeKey, out _);
        }
        return Task.CompletedTask;
    }

    public Task MarkFailedAsync(Guid queueItemId, string error, DateTimeOffset nextVisibleAt, CancellationToken ct)
    {
        if (_items.TryGetValue(queueItemId, out var item))
        {
            _items[queueItemId] = item with
            {
                Status = QueueItemStatus.Pending,
                LastError = error,
                VisibleAt = nextVisibleAt
            };
            _scopeLocks.TryRemove(item.ScopeKey, out _);
        }
        return Task.CompletedTask;
    }
}
