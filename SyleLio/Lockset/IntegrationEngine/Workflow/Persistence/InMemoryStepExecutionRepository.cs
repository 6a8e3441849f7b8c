/*
 * In-memory store of step runs keyed by id, with a second index from idempotency key to id so a
 * repeated step can find its earlier run. Creation claims the key in the index before adding the
 * run, and it undoes that claim if the id is already taken. Updates may replace a run but may not
 * change its key, which keeps the index pointing at the right run.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public sealed class InMemoryStepExecutionRepository : IStepExecutionRepository
{
    private readonly ConcurrentDictionary<Guid, StepExecution> _byId = new();
    private readonly ConcurrentDictionary<string, Guid> _idempotencyIndex = new(StringComparer.Ordinal);

    public Task<StepExecution?> GetAsync(Guid id, CancellationToken ct)
    {
        _byId.TryGetValue(id, out var st);
        return Task.FromResult(st);
    }

    public Task<StepExecution?> FindByIdempotencyKeyAsync(string idempotencyKey, CancellationToken ct)
    {
        // A blank key never matches, because CreateAsync refuses to store runs without a key.
        if (string.IsNullOrWhiteSpace(idempotencyKey))
            return Task.FromResult<StepExecution?>(null);

        if (_idempotencyIndex.TryGetValue(idempotencyKey, out var id) &&
            _byId.TryGetValue(id, out var st))
        {
            return Task.FromResult<StepExecution?>(st);
        }

        return Task.FromResult<StepExecution?>(null);
    }

    public Task CreateAsync(StepExecution step, CancellationToken ct)
    {
        if (step is null) throw new ArgumentNullException(nameof(step));
        if (string.IsNullOrWhiteSpace(step.IdempotencyKey))
            throw new InvalidOperationException("StepExecution.IdempotencyKey is required.");

        // A second create with a known key returns without storing anything, so callers should
        // look up the existing run with FindByIdempotencyKeyAsync.
        if (!_idempotencyIndex.TryAdd(step.IdempotencyKey, step.Id))
        {
            // aynı key ile zaten varsa: no-op gibi davranmak güvenli
            return Task.CompletedTask;
        }

        if (!_byId.TryAdd(step.Id, step))
        {
            // Releases the key so the index never points to a run that was not stored.
            _idempotencyIndex.TryRemove(step.IdempotencyKey, out _);
            throw new InvalidOperationException($"StepExecution already exists: {step.Id}");
        }

        return Task.CompletedTask;
    }

    public Task UpdateAsync(StepExecution step, CancellationToken ct)
    {
        if (step is null) throw new ArgumentNullException(nameof(step));

        // ✅ IdempotencyKey değişmesin (index tutarlılığı için)
        if (!string.IsNullOrWhiteSpace(step.IdempotencyKey))
        {
            // eğer existing var ise key’i kontrol et (optional ama iyi)
            if (_byId.TryGetValue(step.Id, out var existing))
            {
                var oldKey = existing.IdempotencyKey;
                // Keys are compared ordinally, so a change in letter case alone also throws.
                // UpdateAsync with an id that is not yet stored adds the run to _byId without an
                // index entry.
                if (!string.Equals(oldKey, step.IdempotencyKey, StringComparison.Ordinal))
                    throw new InvalidOperationException("IdempotencyKey cannot be changed for an existing StepExecution.");
            }
        }

        _byId[step.Id] = step;
        return Task.CompletedTask;
    }
}
