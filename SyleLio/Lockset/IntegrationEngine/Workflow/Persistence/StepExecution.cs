/*
 * Persisted record of one attempt at one step of a workflow instance, located by
 * WorkflowInstanceId and StepIndex. Its properties are init-only, so a change of status or timing
 * means storing a new copy, for example one made with a `with` expression.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public sealed record StepExecution
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public required Guid WorkflowInstanceId { get; init; }

    public required string StepName { get; init; }
    public required int StepIndex { get; init; }

    /// <summary>
    /// Scope/lock key (customerId:partitionId:...)
    /// </summary>
    public required string ScopeKey { get; init; }

    /// <summary>
    /// Unique constraint amaçlı: WorkflowInstanceId:StepIndex:Attempt
    /// </summary>
    public required string IdempotencyKey { get; init; }

    public StepStatus Status { get; init; } = StepStatus.Pending;

    /// <summary>
    /// Starts at 0 and is one of the parts of the IdempotencyKey format described above.
    /// </summary>
    public int Attempt { get; init; } = 0;

    public DateTimeOffset? StartedAt { get; init; }
    public DateTimeOffset? FinishedAt { get; init; }

    public string? LastError { get; init; }
}
