/*
 * Handles at most one due queue item per call. It loads the item's step record and skips the item
 * when a step with the same idempotency key has already succeeded. It then resolves the instance's
 * recipe and runs the step at the stored index. The step is saved as running before it executes
 * and as succeeded or failed afterwards. Each failure sends the queue item back with a retry time.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;

public sealed class StepRunner
{
    private readonly IScopedQueueRepository _queue;
    private readonly IWorkflowInstanceRepository _instances;
    private readonly IStepExecutionRepository _steps;
    private readonly IRecipeResolver _recipes;
    private readonly IBackoffPolicy _backoff;

    public StepRunner(
        IScopedQueueRepository queue,
        IWorkflowInstanceRepository instances,
        IStepExecutionRepository steps,
        IRecipeResolver recipes,
        IBackoffPolicy backoff)
    {
        _queue = queue;
        _instances = instances;
        _steps = steps;
        _recipes = recipes;
        _backoff = backoff;
    }

    public async Task RunOneAsync(CancellationToken ct)
    {
        // Read once and used as the dequeue cutoff, the start time and the base for retry times,
        // while finish times read the clock again.
        var now = DateTimeOffset.UtcNow;

        var item = await _queue.TryDequeueAsync(now, ct).ConfigureAwait(false);
        if (item is null) return;

        var step = await _steps.GetAsync(item.StepExecutionId, ct).ConfigureAwait(false);
        if (step is null)
        {
            // A missing record gets a fixed five-minute retry instead of the back-off policy.
            await _queue.MarkFailedAsync(item.Id, "StepExecution not found.", now.AddMinutes(5), ct);
            return;
        }

        // Idempotency: if any step execution with same key is already succeeded, mark queue done.
        var existing = await _steps.FindByIdempotencyKeyAsync(step.IdempotencyKey, ct).ConfigureAwait(false);
        if (existing is not null && existing.Status == StepStatus.Succeeded)
        {
            await _queue.MarkDoneAsync(item.Id, ct).ConfigureAwait(false);
            return;
        }

        var instance = await _instances.GetAsync(step.WorkflowInstanceId, ct).ConfigureAwait(false);
        if (instance is null)
        {
            await _queue.MarkFailedAsync(item.Id, "WorkflowInstance not found.", now.AddMinutes(5), ct);
            return;
        }

        try
        {
            var (recipe, ctx) = await _recipes.ResolveAsync(instance, ct).ConfigureAwait(false);
            var steps = recipe.BuildSteps(ctx);

            // The index is checked against the newly built list, so index 3 with three steps
            // throws and is retried.
            if (step.StepIndex < 0 || step.StepIndex >= steps.Count)
                throw new InvalidOperationException($"Invalid step index {step.StepIndex} for recipe '{recipe.Name}'.");

            var actual = steps[step.StepIndex];

            // Mark step running
            step = step with { Status = StepStatus.Running, StartedAt = now, Attempt = step.Attempt + 1 };
            await _steps.UpdateAsync(step, ct).ConfigureAwait(false);

            var result = await actual.ExecuteAsync(ctx, ct).ConfigureAwait(false);
            if (!result.Success)
                throw result.Exception ?? new InvalidOperationException($"{actual.Name} failed: {result.ErrorCode} {result.Message}");

            step = step with { Status = StepStatus.Succeeded, FinishedAt = DateTimeOffset.UtcNow, LastError = null };
            await _steps.UpdateAsync(step, ct).ConfigureAwait(false);
            await _queue.MarkDoneAsync(item.Id, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Failures before the running update leave Attempt unchanged, and zero is raised to 1,
            // so GetDelay(1) is used.
            var delay = _backoff.GetDelay(step.Attempt <= 0 ? 1 : step.Attempt);
            step = step with { Status = StepStatus.Failed, FinishedAt = DateTimeOffset.UtcNow, LastError = ex.Message };
            await _steps.UpdateAsync(step, ct).ConfigureAwait(false);
            await _queue.MarkFailedAsync(item.Id, ex.Message, now.Add(delay), ct);
        }
    }
}
