/*
 * Holds work items in one shared FIFO queue and runs one item per RunOneAsync call. A counting
 * semaphore tracks queued items. A one-slot semaphore per scope key means items with the same
 * scope never run at the same time, even across concurrent consumers.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationEngine.Queueing;

public sealed class InMemoryWorkflowQueue : IWorkflowQueue
{
    private readonly ConcurrentQueue<WorkItem> _global = new();
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly SemaphoreSlim _signal = new(0);   // counts available items

    public Task EnqueueAsync(ScopeKey key,
        Func<CancellationToken, Task> work, CancellationToken ct)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        _global.Enqueue(new WorkItem(key, work));
        _signal.Release();             // wake a consumer
        return Task.CompletedTask;
    }

    public async Task RunOneAsync(CancellationToken ct)
    {
        await _signal.WaitAsync(ct).ConfigureAwait(false);
        // Each Release is paired with one Enqueue, so this normally succeeds; if the queue is
        // empty, the call just returns.
        if (!_global.TryDequeue(out var item)) return;

        var gate = _locks.GetOrAdd(item.Key.Value, _ => new SemaphoreSlim(1, 1));
        try
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Put the item back so another consumer can run it.
            _global.Enqueue(item);
            _signal.Release();
            throw;
        }
        try
        {
            await item.Work(ct).ConfigureAwait(false);
        }
        finally
        {
            gate.Release();
        }
    }

    private sealed record WorkItem(ScopeKey Key, Func<CancellationToken, Task> Work);
}
