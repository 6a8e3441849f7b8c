/*
 * Asks a recipe for its steps, then queues each step under a key that the key strategy derives
 * from the step's scope. Steps with the same scope therefore share a queue key. Steps are handed
 * to the queue one at a time, in the order the recipe returned them.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Queueing;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow;

public sealed class LocksetWorkflowEngine
{
    private readonly IWorkflowQueue _workQueue;
    private readonly IQueueKeyStrategy _keyStrategy;

    public LocksetWorkflowEngine(IWorkflowQueue workQueue, IQueueKeyStrategy keyStrategy)
    {
        _workQueue = workQueue ?? throw new ArgumentNullException(nameof(workQueue));
        _keyStrategy = keyStrategy ?? throw new ArgumentNullException(nameof(keyStrategy));
    }

    public async Task EnqueueRecipeAsync(ILocksetWorkflowRecipe recipe, LocksetIntegrationContext ctx, CancellationToken ct)
    {
        if (recipe is null) throw new ArgumentNullException(nameof(recipe));
        if (ctx is null) throw new ArgumentNullException(nameof(ctx));

        // A null or empty step list returns without queueing anything.
        IReadOnlyList<ILocksetIntegrationStep> steps = recipe.BuildSteps(ctx);
        if (steps is null || steps.Count == 0)
            return;

        foreach (ILocksetIntegrationStep step in steps)
        {
            // The scope is computed now, at enqueue time, from the same context the step will
            // later run with.
            var scope = step.GetScope(ctx);
            ScopeKey key = _keyStrategy.GetKey(scope);

            // The lambda captures step and ctx. It runs with the queue's own token innerCt, while
            // ct is only passed to the enqueue call.
            await _workQueue.EnqueueAsync(key, async innerCt =>
            {
                var result = await step.ExecuteAsync(ctx, innerCt).ConfigureAwait(false);
                // A failed result becomes an exception, so the queue sees the failure. The
                // result's own exception is used if present, otherwise an
                // InvalidOperationException naming the step, error code and message.
                if (!result.Success)
                    throw result.Exception ?? new InvalidOperationException($"Step '{step.Name}' failed. {result.ErrorCode} {result.Message}");
            }, ct).ConfigureAwait(false);
        }
    }
}
