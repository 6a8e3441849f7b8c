/*
 * Records, per key, when a status request was made until its reply is marked received. Repeat
 * MarkPending calls overwrite the time, and removing an unknown key does nothing.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationWorker.Status;

public sealed class StatusRequestTracker
{
    private readonly ConcurrentDictionary<string, DateTimeOffset> _pending = new();

    public void MarkPending(string key) => _pending[key] = DateTimeOffset.UtcNow;

    public void MarkReceived(string key) => _pending.TryRemove(key, out _);

    public bool IsPending(string key, out DateTimeOffset requestedAt)
        => _pending.TryGetValue(key, out requestedAt);
}
