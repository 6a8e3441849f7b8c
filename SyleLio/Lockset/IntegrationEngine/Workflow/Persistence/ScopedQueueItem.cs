/*
 * Immutable queue entry tying one step run of a workflow instance to the scope key the queue
 * serializes on.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public sealed record ScopedQueueItem
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public required string ScopeKey { get; init; }

    public required Guid WorkflowInstanceId { get; init; }
    public required Guid StepExecutionId { get; init; }

    public QueueItemStatus Status { get; init; } = QueueItemStatus.Pending;

    /// <summary>
    /// By default the item is visible from creation, and a failure moves this time later to delay
    /// the retry.
    /// </summary>
    public DateTimeOffset VisibleAt { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? DequeuedAt { get; init; }

    public int Attempt { get; init; } = 0;
    public string? LastError { get; init; }

    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;
}
