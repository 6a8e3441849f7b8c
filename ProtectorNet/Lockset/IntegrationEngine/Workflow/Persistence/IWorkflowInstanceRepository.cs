/*
 * Persists workflow instances. FindRunnableAsync returns at most take instances judged runnable at
 * the supplied time, so callers can poll in bounded batches.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public interface IWorkflowInstanceRepository
{
    Task<WorkflowInstance?> GetAsync(Guid id, CancellationToken ct);
    Task CreateAsync(WorkflowInstance instance, CancellationToken ct);
    Task UpdateAsync(WorkflowInstance instance, CancellationToken ct);
    Task<IReadOnlyList<WorkflowInstance>> FindRunnableAsync(DateTimeOffset now, int take, CancellationToken ct);
}
