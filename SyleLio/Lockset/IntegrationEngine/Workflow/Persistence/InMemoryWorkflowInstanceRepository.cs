/*
 * In-memory store of workflow instances keyed by id. Creating a duplicate id throws, while
 * UpdateAsync replaces or adds an instance and stamps UpdatedAt with the current UTC time.
 * FindRunnableAsync returns pending or running instances whose NextRunAt has passed, earliest
 * first, capped at take.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public class InMemoryWorkflowInstanceRepository : IWorkflowInstanceRepository
{
    private readonly ConcurrentDictionary<Guid, WorkflowInstance> _store = new();

    public Task CreateAsync(WorkflowInstance instance, CancellationToken ct)
    {
        if (!_store.TryAdd(instance.Id, instance))
            throw new InvalidOperationException($"WorkflowInstance already exists: {instance.Id}");
        return Task.CompletedTask;
    }

    public Task<WorkflowInstance?> GetAsync(Guid id, CancellationToken ct)
    {
        _store.TryGetValue(id, out var w);
        return Task.FromResult(w);
    }

    public Task UpdateAsync(WorkflowInstance instance, CancellationToken ct)
    {
        // Any UpdatedAt set by the caller is overwritten here.
        _store[instance.Id] = instance with { UpdatedAt = DateTimeOffset.UtcNow };
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<WorkflowInstance>> FindRunnableAsync(DateTimeOffset now, int take, CancellationToken ct)
    {
        // Running instances also qualify, so one that stays running with a due NextRunAt is
        // returned on every poll.
        var list = _store.Values
            .Where(w => (w.Status == WorkflowStatus.Pending || w.Status == WorkflowStatus.Running) && w.NextRunAt <= now)
            .OrderBy(w => w.NextRunAt)
            .Take(take)
            .ToList();

        return Task.FromResult((IReadOnlyList<WorkflowInstance>)list);
    }
}
