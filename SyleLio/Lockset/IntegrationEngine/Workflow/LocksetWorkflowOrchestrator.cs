/*
 * Creates a stored workflow run from a recipe, stores one step record per built step, then queues
 * a single work item under the first step's scope key. That queued work runs every step in order.
 * It updates each step record and the run's current index and status, and stops at the first
 * failure. Each run's outcome goes through a completion kept per instance id, which the caller can
 * await by asking to wait. A null outcome means success, and any other text is raised to the
 * caller as an exception, while failures inside the queued work are stored and never rethrown to
 * the queue.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow
{
    public sealed class LocksetWorkflowOrchestrator
    {
        private readonly ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.IWorkflowInstanceRepository _instances;
        private readonly ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.IStepExecutionRepository _steps;
        private readonly ProtectorNet.Lockset.IntegrationEngine.Queueing.IWorkflowQueue _workQueue;
        private readonly ProtectorNet.Lockset.IntegrationEngine.Queueing.IQueueKeyStrategy _keyStrategy;

        /// <summary>
        /// Holds the completion of each run still in progress, keyed by instance id. StartAsync
        /// adds the entry before the work is queued, and the queued work removes it when it ends,
        /// whatever the outcome.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<System.Guid, System.Threading.Tasks.TaskCompletionSource<string?>> _completions = new();

        public LocksetWorkflowOrchestrator(
            ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.IWorkflowInstanceRepository instances,
            ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.IStepExecutionRepository steps,
            ProtectorNet.Lockset.IntegrationEngine.Queueing.IWorkflowQueue workQueue,
            ProtectorNet.Lockset.IntegrationEngine.Queueing.IQueueKeyStrategy keyStrategy)
        {
            _instances = instances;
            _steps = steps;
            _workQueue = workQueue;
            _keyStrategy = keyStrategy;
        }

        /// <summary>
        /// Builds the failure text from the result. When both fields are set they are joined, as
        /// "E42: timeout". When only one is set, that one is used alone. When both are blank, a
        /// fixed fallback text is used.
        /// </summary>
        private static string? GetStepError(ProtectorNet.Lockset.Abstract.Models.StepResult result)
        {
            if (!string.IsNullOrWhiteSpace(result.Message))
                return string.IsNullOrWhiteSpace(result.ErrorCode) ? result.Message : $"{result.ErrorCode}: {result.Message}";

            if (!string.IsNullOrWhiteSpace(result.ErrorCode))
                return result.ErrorCode;

            return "Step failed (no error message provided).";
        }

        /// <summary>
        /// Marks the step at failedIndex as Failed, both in the store and in the in-memory list,
        /// and then stores the run as Failed with the given error. If the run can no longer be
        /// loaded, only the step is updated. Completing the caller's wait is left to the caller of
        /// this method.
        /// </summary>
        private async System.Threading.Tasks.Task FailAsync(
            System.Guid instanceId,
            System.Collections.Generic.List<ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.StepExecution> stepExecs,
            int failedIndex,
            string error,
            System.Threading.CancellationToken ct)
        {
            // Step records are changed by copying them with "with", so the list slot is replaced
            // with the copy once it has been stored.
            var failedExec = stepExecs[failedIndex] with { Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.StepStatus.Failed };
            await _steps.UpdateAsync(failedExec, ct).ConfigureAwait(false);
            stepExecs[failedIndex] = failedExec;

            var current = await _instances.GetAsync(instanceId, ct).ConfigureAwait(false);
            if (current is not null)
            {
                await _instances.UpdateAsync(current with
                {
                    Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.WorkflowStatus.Failed,
                    LastError = error
                }, ct).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The token ct covers only creating the records, queueing and the optional wait, because
        /// the queued work receives its own token from the queue. The method always returns the new
        /// instance id, and when wait is false it returns as soon as the work is queued.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Guid> StartAsync(
            ProtectorNet.Lockset.Abstract.Recipes.ILocksetWorkflowRecipe recipe,
            ProtectorNet.Lockset.Abstract.LocksetIntegrationContext ctx,
            System.Threading.CancellationToken ct,
            bool wait = false)
        {
            if (recipe is null) throw new System.ArgumentNullException(nameof(recipe));
            if (ctx is null) throw new System.ArgumentNullException(nameof(ctx));

            // Build the recipe NOW so per-step scope + idempotency can be persisted deterministically.
            var builtSteps = recipe.BuildSteps(ctx);
            // A null or empty step list is rejected before anything is stored.
            if (builtSteps is null || builtSteps.Count == 0)
                throw new System.InvalidOperationException($"Recipe '{recipe.Name}' produced no steps.");

            // A new run starts as Pending at step index 0 with attempt 0. Its Id is read only
            // after CreateAsync.
            var instance = new ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.WorkflowInstance
            {
                IntegrationKey = ctx.IntegrationKey,
                RecipeName = recipe.Name,
                GatewayExternalId = ctx.GatewayExternalId,
                LocksetExternalId = ctx.LocksetExternalId,
                Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.WorkflowStatus.Pending,
                CurrentStepIndex = 0,
                Attempt = 0,
                NextRunAt = System.DateTimeOffset.UtcNow
            };

            await _instances.CreateAsync(instance, ct).ConfigureAwait(false);

            // RunContinuationsAsynchronously keeps a waiting caller's continuation from running
            // inline inside the queued work when TrySetResult is called there.
            var completion = new System.Threading.Tasks.TaskCompletionSource<string?>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            // The entry is registered before the work is queued, so the work cannot finish and
            // remove it before it exists.
            _completions[instance.Id] = completion;

            // Persist one StepExecution per step (all start as Pending).
            var stepExecs = new System.Collections.Generic.List<ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.StepExecution>(builtSteps.Count);
            for (int i = 0; i < builtSteps.Count; i++)
            {
                // A null step stops the start, but the run and the step records created before it
                // stay stored.
                var step = builtSteps[i] ?? throw new System.InvalidOperationException($"Null step at index {i}.");
                var scope = step.GetScope(ctx);
                var key = _keyStrategy.GetKey(scope);

                var exec = new ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.StepExecution
                {
                    WorkflowInstanceId = instance.Id,
                    StepName = step.Name,
                    StepIndex = i,
                    ScopeKey = key.Value,
                    IdempotencyKey = $"{instance.Id}:{i}:{step.Name}:{key.Value}",
                    Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.StepStatus.Pending,
                    Attempt = 0
                };

                await _steps.CreateAsync(exec, ct).ConfigureAwait(false);
                stepExecs.Add(exec);
            }

            // Only the first step's scope chooses the queue key. Later steps' keys are stored but
            // do not change where the single work item runs.
            var scope0 = builtSteps[0].GetScope(ctx);
            var scopeKey0 = _keyStrategy.GetKey(scope0);

            // The queued work closes over the built steps, the in-memory step list, the context
            // and the completion, so the work and StartAsync share that state.
            async System.Threading.Tasks.Task WorkAsync(System.Threading.CancellationToken token)
            {
                try
                {
                    // If the store returns nothing, the in-memory instance created above is used
                    // as the base.
                    var current = await _instances.GetAsync(instance.Id, token).ConfigureAwait(false) ?? instance;
                    await _instances.UpdateAsync(current with
                    {
                        Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.WorkflowStatus.Running,
                        CurrentStepIndex = 0
                    }, token).ConfigureAwait(false);

                    for (int i = 0; i < builtSteps.Count; i++)
                    {
                        // A cancellation between steps goes to the outer catch, which stores the
                        // run as Failed.
                        token.ThrowIfCancellationRequested();

                        var step = builtSteps[i];

                        // mark step as running
                        var stepExec = stepExecs[i] with
                        {
                            Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.StepStatus.Running,
                            Attempt = stepExecs[i].Attempt + 1
                        };
                        await _steps.UpdateAsync(stepExec, token).ConfigureAwait(false);
                        stepExecs[i] = stepExec;

                        ProtectorNet.Lockset.Abstract.Models.StepResult? result = null;
                        try
                        {
                            result = await step.ExecuteAsync(ctx, token).ConfigureAwait(false);
                        }
                        catch (System.Exception ex)
                        {
                            // Unexpected exception (bug / unhandled)
                            var error = $"Step '{step.Name}' threw: {ex.Message}";

                            await FailAsync(instance.Id, stepExecs, i, error, token).ConfigureAwait(false);
                            completion.TrySetResult(error);

                            // IMPORTANT: we already handled workflow failure. Do NOT rethrow into the queue.
                            return;
                        }

                        // A null result falls into the failure branch, the same as a result with
                        // Success set to false.
                        if (result is not null && result.Success)
                        {
                            stepExec = stepExec with { Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.StepStatus.Succeeded };
                            await _steps.UpdateAsync(stepExec, token).ConfigureAwait(false);
                            stepExecs[i] = stepExec;

                            var updated = await _instances.GetAsync(instance.Id, token).ConfigureAwait(false) ?? instance;
                            // After success the index points past the finished step. With three
                            // steps it ends at 3, the step count.
                            await _instances.UpdateAsync(updated with { CurrentStepIndex = i + 1 }, token).ConfigureAwait(false);
                        }
                        else
                        {
                            var error = GetStepError(result);
                            await FailAsync(instance.Id, stepExecs, i, error!, token).ConfigureAwait(false);
                            // TrySetResult ignores any later attempt to complete the same run, so
                            // each run reports only one outcome.
                            completion.TrySetResult(error);

                            // IMPORTANT: we already handled workflow failure. Do NOT rethrow into the queue.
                            return;
                        }
                    }

                    // This point is reached only when every step succeeded.
                    var final = await _instances.GetAsync(instance.Id, token).ConfigureAwait(false) ?? instance;
                    await _instances.UpdateAsync(final with
                    {
                        Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.WorkflowStatus.Succeeded
                    }, token).ConfigureAwait(false);

                    // Completed successfully.
                    completion.TrySetResult(null);
                }
                catch (System.Exception ex)
                {
                    // The caller receives this short text, while LastError below stores the whole
                    // exception text including its stack trace.
                    var error = $"Workflow '{instance.RecipeName}' failed: {ex.Message}";

                    var current = await _instances.GetAsync(instance.Id, token).ConfigureAwait(false) ?? instance;
                    await _instances.UpdateAsync(current with
                    {
                        Status = ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence.WorkflowStatus.Failed,
                        LastError = ex.ToString()
                    }, token).ConfigureAwait(false);

                    completion.TrySetResult(error);

                    // IMPORTANT: outer error handling done here. Do not rethrow.
                    return;
                }
                finally
                {
                    // This runs on every path, including the early returns after a step fails, so
                    // finished runs do not stay in the dictionary.
                    _completions.TryRemove(instance.Id, out _);
                }
            }


            // The key value is wrapped again as a queue ScopeKey, and the local function is passed
            // as the work to run.
            await _workQueue.EnqueueAsync(
                ProtectorNet.Lockset.IntegrationEngine.Queueing.ScopeKey.From(scopeKey0.Value),
                WorkAsync,
                ct).ConfigureAwait(false);

            // If the caller wants the outcome immediately, wait for the workflow to finish.
            if (wait)
            {
                // WaitAsync(ct) cancels only the caller's wait, not the queued work. A null result
                // means success, and any other text becomes the exception message.
                var error = await completion.Task.WaitAsync(ct).ConfigureAwait(false);
                if (error is not null)
                    throw new System.InvalidOperationException(error);
            }
            return instance.Id;
        }
    }
}
