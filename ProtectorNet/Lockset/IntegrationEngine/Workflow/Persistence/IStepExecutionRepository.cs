/*
 * Step executions are found by id or idempotency key, letting callers detect an existing step
 * before creating a duplicate.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public interface IStepExecutionRepository
{
    Task<StepExecution?> GetAsync(Guid id, CancellationToken ct);
    Task<StepExecution?> FindByIdempotencyKeyAsync(string idempotencyKey, CancellationToken ct);
    Task CreateAsync(StepExecution step, CancellationToken ct);
    Task UpdateAsync(StepExecution step, CancellationToken ct);
}
