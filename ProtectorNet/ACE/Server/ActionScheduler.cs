/*
 * Runs action plans as chains of actions pulled from one bounded queue. ScheduleAction logs the
 * start of a plan and queues its starting action. Start launches a reader loop that hands each
 * dequeued action to its own task. There, ProcessItem runs the action under an optional timeout,
 * logs the outcome, stores the last result in the context and queues the Then, Fail and Always
 * follow-ups. Follow-ups are written back to the same bounded queue, so a full queue makes those
 * writes wait. Stop completes the queue, and the reader loop ends once the queue is drained.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Util;
using System.Linq;
using System.Threading.Channels;
using System.Threading;

namespace ProtectorNet.ACE.Server
{
    /// <summary>
    /// An ActionScheduler that will process Actions and recursively spawns actions it manages. Thread safe.
    /// The ActionScheduler has a maximum action queue depth so spawning actions faster than it can process them,
    /// might cause the thread that is spawning the actions to block if not handled properly as a new thread.
    /// </summary>
    public class ActionScheduler : IActionScheduler
    {
        private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        
        private readonly ILogger<ActionScheduler> _log;
        private bool _isRunning;
        /// <summary>
        /// The channel is bounded to MaxActionQueueDepth. With the channel's default full mode,
        /// WriteAsync waits for space rather than dropping actions.
        /// </summary>
        private readonly Channel<ActionWrapper> _actionQueue;
        private readonly ActionSchedulerConfig _config;

        public ActionScheduler(ActionSchedulerConfig config, ILogger<ActionScheduler> log)
        {
            _config = config;
            _log = log;

            _actionQueue = Channel.CreateBounded<ActionWrapper>(config.MaxActionQueueDepth);
        }

        /// <summary>
        /// A second call while the scheduler is running logs an error and returns without starting
        /// another reader loop.
        /// </summary>
        public void Start()
        {
            _log.LogInformation("Attempting to start Action Scheduler");
            if (_isRunning)
            {
                 _log.LogError("Action Scheduler already running");
                return;
            }

            _isRunning = true;
            _log.LogInformation("Action Scheduler started. Max Actions {0}", _config.MaxActionQueueDepth);
            StartProcessing();
        }

        public void Stop()
        {
            _log.LogInformation("Stopping Action Scheduler");
            // Completing the writer lets the reader loop drain what is already queued and then
            // exit. Any ScheduleAction call made after this throws on the write.
            _actionQueue.Writer.Complete();
            _cancelTokenSource.Cancel();
            _isRunning = false;
        }

        public async Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableActionPlan actionPlan, IActionContext context)
        {
            _log.LogInformation("Scheduling action plan {0}", actionPlan.Name);
            await context.LogStartActionPlan(customerId, partitionId);

            await ScheduleAction(tenantId, customerId, partitionId, actionPlan.StartingAction, context);
        }

        /// <summary>
        /// Wraps the action with its context and the customer and partition ids it runs under. The
        /// await waits while the queue is full.
        /// </summary>
        public async Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableAction action, IActionContext context)
        {
            _log.LogInformation("Scheduling action {0} action cost is {1}", action.ActionType, action.Expense);
            await _actionQueue.Writer.WriteAsync(new ActionWrapper(context, action, customerId, partitionId));
        }

        private void StartProcessing()
        {
            var processor = Task.Run(async () =>
            {
                // WaitToReadAsync returns false only after the writer is completed and the queue
                // is empty, and that ends this loop.
                while (await _actionQueue.Reader.WaitToReadAsync())
                {
                    var action = await _actionQueue.Reader.ReadAsync();
                    // Each action runs on its own task that is not awaited, so actions execute
                    // concurrently while the loop keeps dequeuing. Exceptions are caught here
                    // because nothing else observes this task.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await ProcessItem(action);
                        }
                        catch (Exception ex)
                        {
                            _log.LogError(ex, "Error Processing");
                        }
                    });
                }
            });
        }

        private async Task ProcessItem(ActionWrapper actionWrapper)
        {
            var action = actionWrapper.Action;
            _log.LogDebug(@"Processing Action From Queue of type {0}", action.ActionType);
            // The timeout is configured in seconds and converted to milliseconds; for example, 30
            // becomes 30000. A value of 0 means the action is awaited without a limit.
            var timeout = action.UnderlyingAction.SupportsTimeout ? action.UnderlyingAction.Timeout * 1000 : 0;
            await actionWrapper.Context.LogActionStarted(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The action starts before the branch below, so the delay races an action that is
            // already running.
            var actionTask = ExecuteAction(action, actionWrapper.Context);
            ActionResult result = null;
            if (timeout > 0)
            {
                // Whichever task finishes first decides the path. When the delay wins, this method
                // does not read the action's eventual outcome.
                if (await Task.WhenAny(actionTask, Task.Delay(timeout)) == actionTask)
                {
                    // Task completed within timeout.
                    try
                    {
                        result = await actionTask;
                        sw.Stop();
                        var timeTaken = sw.ElapsedMilliseconds;
                        if (result.IsSuccessful)
                        {
                            await actionWrapper.Context.LogActionSuccess(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken);
                            actionWrapper.Context.SetLastResult(result.Result);
                        }
                        else
                        {
                            // A failure marked as silent is logged only when the context's logging
                            // level is Debug. The result is stored as the last result in either
                            // case.
                            if (!result.ErrorIsSilent || actionWrapper.Context.Logging == ACELogLevel.Debug)
                                await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, result.ErrorResult.Message); ;
                            actionWrapper.Context.SetLastResult(result.Result);
                        }
                    }
                    catch (Exception ex)
                    {
                        sw.Stop();
                        var timeTaken = sw.ElapsedMilliseconds;
                        await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, ex.Message);
                        _log.LogError(ex, "Error Processing");
                        result = ActionResult.Error(ex);
                        actionWrapper.Context.SetLastResult(null);
                    }
                }
                else
                {
                    // Timeout occurred.
                    sw.Stop();
                    var timeTaken = sw.ElapsedMilliseconds;
                    // A timeout is treated as a failure, so the Fail and Always follow-ups below
                    // still get queued.
                    await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, ProtectorNET.ACE.Validation.TimeoutExceeded);
                    result = ActionResult.Error(ProtectorNET.ACE.Validation.TimeoutExceeded);
                    actionWrapper.Context.SetLastResult(null);
                }
            }
            else
            {
                // Without a timeout, the action is awaited for as long as it takes, with the same
                // logging and result handling as the timed path.
                try
                {
                    result = await actionTask;
                    sw.Stop();
                    var timeTaken = sw.ElapsedMilliseconds;
                    if (result.IsSuccessful)
                    {
                        await actionWrapper.Context.LogActionSuccess(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken);
                        actionWrapper.Context.SetLastResult(result.Result);
                    }
                    else
                    {
                        if (!result.ErrorIsSilent || actionWrapper.Context.Logging == ACELogLevel.Debug)
                            await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, result.ErrorResult.Message);
                        actionWrapper.Context.SetLastResult(result.Result);
                    }
                }
                catch (Exception ex)
                {
                    sw.Stop();
                    int timeTaken = (int)sw.ElapsedMilliseconds;
                    await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, ex.Message);
                    _log.LogError(ex, "Error Processing");
                    result = ActionResult.Error(ex);
                    actionWrapper.Context.SetLastResult(null);
                }
            }

            // Follow-ups are queued only after the outcome is logged and the last result is
            // stored, so the next action can read that result from the shared context.
            if (result.IsSuccessful)
            {
                // Then is queued only if the underlying action supports a success branch.
                if (action.Then != null && action.UnderlyingAction.SupportsSuccess)
                {
                    if (!result.HasBranches)
                    {
                        await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, action.Then, actionWrapper.Context);
                    }
                    else
                    {
                        //Clone the correct tree and actions
                        var toSchedule = ActionTreeHelper.CloneFromLastResultCollection(action.Then, actionWrapper.Context, result.Branches.ToArray());
                        // A result with branches fans out: the Then subtree is cloned once per
                        // branch. Each clone is paired with its own context (Item1) and starting
                        // action (Item2), and each pair is queued separately.
                        foreach (var newAction in toSchedule)
                            await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, newAction.Item2, newAction.Item1);
                    }
                }
            }
            else
            {
                // Fail covers unsuccessful results as well as exceptions and timeouts, since those
                // also leave an error result.
                if (action.Fail != null && action.UnderlyingAction.SupportsFail)
                    await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, action.Fail, actionWrapper.Context);
            }

            // Always is queued after the success or failure follow-up, whatever the outcome.
            if (action.Always != null)
                await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, action.Always, actionWrapper.Context);

        }
        private async Task<ActionResult> ExecuteAction(IExecutableAction action, IActionContext context)
        {
            return await action.Action(context);
        }

        /// <summary>
        /// Bundles what a queued action needs: the context it runs in and the customer and
        /// partition it runs for.
        /// </summary>
        private class ActionWrapper
        {
            public ActionWrapper(IActionContext context, IExecutableAction action, int customerId, int partitionId)
            {
                Context = context;
                Action = action;
                CustomerId = customerId;
                PartitionId = partitionId;
            }

            public IActionContext Context { get; }
            public IExecutableAction Action { get; }
            public int CustomerId { get; }
            public int PartitionId { get; }
        }
    }
}
