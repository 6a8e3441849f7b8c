/*
 * Work is queued as a delegate that takes a token. RunOneAsync takes no key, so the queue itself
 * picks what runs next.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Queueing;

/// <summary>
/// Key-scoped queue: enqueue work under ScopeKey, processor serializes per key.
/// </summary>
public interface IWorkflowQueue
{
    Task EnqueueAsync(ScopeKey key, Func<CancellationToken, Task> work, CancellationToken ct);
    Task RunOneAsync(CancellationToken ct);
}
