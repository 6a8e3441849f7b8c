/*
 * Runs action plans by putting single actions on a bounded channel and executing each one on its
 * own task. Scheduling a plan logs the plan start and enqueues only its starting action. Start
 * launches one reader loop that hands each dequeued item to ProcessItem without awaiting it.
 * ProcessItem applies a timeout capped by ACELimitsConfig, logs the outcome and stores the last
 * result on the context, which is shared by the action and its follow-ups. It then enqueues the
 * Then, Fail and Always follow-ups into the same queue. Stop completes the writer, so the reader
 * loop ends once the queue is drained.
 */
using System.Diagnostics;
using System.Threading.Channels;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Util;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE;
using ProtectorNET.ACE;

namespace ProtectorNet.ACE.Server
{
    public class ActionScheduler : IActionScheduler
    {
        private readonly ILogger<ActionScheduler> _log;
        /// <summary>
        /// This guards Start against launching a second reader loop; Stop clears it.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// The channel is bounded to MaxActionQueueDepth, and WriteAsync waits for space when it is
        /// full. Callers of ScheduleAction, including ProcessItem enqueueing follow-ups, are held
        /// back rather than having their items dropped.
        /// </summary>
        private readonly Channel<ActionWrapper> _actionQueue;
        private readonly ActionSchedulerConfig _config;
        private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ACELimitsConfig _aceLimits;

        public ActionScheduler(
            ActionSchedulerConfig config,
            ILogger<ActionScheduler> log,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ACELimitsConfig aceLimits
            )
        {
            _config = config;
            _log = log;
            _actionQueue = Channel.CreateBounded<ActionWrapper>(config.MaxActionQueueDepth);
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _aceLimits = aceLimits;
        }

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
            // After the writer is completed, the reader loop exits once the queued items are read,
            // and any later write to the channel throws ChannelClosedException.
            _actionQueue.Writer.Complete();
            _cancelTokenSource.Cancel();
            _isRunning = false;
        }

        /// <summary>
        /// This records the plan start through the context and enqueues only the starting action;
        /// later actions are reached through ProcessItem's branch scheduling. The tenant used
        /// during processing comes from the context, not from tenantId.
        /// </summary>
        public async Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableActionPlan actionPlan, IActionContext context)
        {
            _log.LogInformation("Scheduling action plan {0}", actionPlan.Name);
            await context.LogStartActionPlan(customerId, partitionId);
            await ScheduleAction(tenantId, customerId, partitionId, actionPlan.StartingAction, context);
        }
        /// <summary>
        /// Awaiting this waits only for a free queue slot, not for the action to run.
        /// </summary>
        public async Task ScheduleAction(Guid tenantId, int customerId, int partitionId, IExecutableAction action, IActionContext context)
        {
            _log.LogInformation("Scheduling action {0} action cost is {1}", action.ActionType, action.Expense);
            await _actionQueue.Writer.WriteAsync(new ActionWrapper(context, action, customerId, partitionId));
        }

        private void StartProcessing()
        {
            // This is the single background reader. WaitToReadAsync returns false only once the
            // writer is completed and the queue is empty, which ends the loop.
            _ = Task.Run(async () =>
            {
                while (await _actionQueue.Reader.WaitToReadAsync())
                {
                    var actionWrapper = await _actionQueue.Reader.ReadAsync();

                    // Each item runs on its own unawaited task, so queued actions run
                    // concurrently. Branches of one plan can overlap and may finish in any order.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await ProcessItem(actionWrapper);
                        }
                        catch (Exception ex)
                        {
                            _log.LogError(ex, "Error Processing");
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Executes one queued action and enqueues its follow-ups. Then runs on success if the
        /// action supports it, Fail on failure if supported, and Always in either case.
        /// </summary>
        private async Task ProcessItem(ActionWrapper actionWrapper)
        {
            var action = actionWrapper.Action;

            var tenantId = actionWrapper.Context.TenantId;
            var tenant = _multiTenantConfigurationManager.FindTenant(tenantId);
            // Actions whose context tenant is not found are dropped without logging, and none of
            // their branches are scheduled.
            if (tenant == null)
            {
                return;
            }

            _log.LogDebug("Processing Action From Queue of type {0}", action.ActionType);

            // Action timeouts are in seconds and are converted to milliseconds here; 0 means no
            // time limit. For example, Timeout 30 gives 30000 ms.
            int timeout = action.UnderlyingAction.SupportsTimeout ? action.UnderlyingAction.Timeout * 1000 : 0;

            // This caps the timeout when a ceiling is set. For example, an action timeout of 120 s
            // with MaxActionTimeout 60 gives 60000 ms. An action with timeout 0 stays unlimited
            // because 0 is never greater than the cap.
            if (_aceLimits.MaxActionTimeout > 0 && timeout > _aceLimits.MaxActionTimeout * 1000)
                timeout = _aceLimits.MaxActionTimeout * 1000;

            await actionWrapper.Context.LogActionStarted(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action);

            var sw = new Stopwatch();
            sw.Start();
            // The action is started before the timeout check, so the stopwatch covers its whole
            // run in both branches.
            var actionTask = ExecuteAction(action, actionWrapper.Context);
            ActionResult result;
            if (timeout > 0)
            {

                // WhenAny completes with whichever task finishes first. If the delay wins, the
                // action is reported as failed with TimeoutExceeded.
                if (await Task.WhenAny(actionTask, Task.Delay(timeout)) == actionTask)
                {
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
                            // A silent error is logged as a failure only at Debug logging level.
                            // Its result is still stored on the context and the Fail branch still
                            // runs.
                            if (!result.ErrorIsSilent || actionWrapper.Context.Logging == ACELogLevel.Debug)
                                await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, result.ErrorResult.Message);
                            // Failed results still pass their Result to the context for the next
                            // action; exceptions and timeouts set it to null instead.
                            actionWrapper.Context.SetLastResult(result.Result);
                        }
                    }
                    catch (Exception ex)
                    {
                        sw.Stop();
                        var timeTaken = sw.ElapsedMilliseconds;
                        await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, ex.Message);
                        _log.LogError(ex, "Error Processing");
                        // The exception is turned into an error result, so the Fail and Always
                        // branches below still run.
                        result = ActionResult.Error(ex);
                        actionWrapper.Context.SetLastResult(null);
                    }
                }
                else
                {
                    sw.Stop();
                    var timeTaken = sw.ElapsedMilliseconds;
                    await actionWrapper.Context.LogActionFailed(actionWrapper.CustomerId, actionWrapper.PartitionId, actionWrapper.Context.Plan, action, timeTaken, Validation.TimeoutExceeded);
                    result = ActionResult.Error(Validation.TimeoutExceeded);
                    actionWrapper.Context.SetLastResult(null);
                }
            }
            else
            {
                // Without a timeout, the action is awaited for as long as it takes.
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

            if (result.IsSuccessful)
            {
                if (action.Then != null && action.UnderlyingAction.SupportsSuccess)
                {
                    // Without branches, the Then action is enqueued once with the same context.
                    if (!result.HasBranches)
                    {
                        await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, action.Then, actionWrapper.Context);
                    }
                    else
                    {
                        // With branches, the Then subtree is cloned once per branch. Each clone is
                        // paired with its own context, Item1 being the context and Item2 the
                        // action, and each pair is enqueued separately.
                        var toSchedule = ActionTreeHelper.CloneFromLastResultCollection(action.Then, actionWrapper.Context, result.Branches.ToArray());
                        foreach (var newAction in toSchedule)
                            await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, newAction.Item2, newAction.Item1);
                    }
                }
            }
            else
            {
                if (action.Fail != null && action.UnderlyingAction.SupportsFail)
                    await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, action.Fail, actionWrapper.Context);
            }

            // Always is enqueued after Then or Fail whatever the outcome, needs no Supports flag,
            // and uses the original context rather than any branch clone.
            if (action.Always != null)
                await ScheduleAction(actionWrapper.Context.TenantId, actionWrapper.CustomerId, actionWrapper.PartitionId, action.Always, actionWrapper.Context);
        }

        /// <summary>
        /// Because this method is async, an exception thrown synchronously by action.Action becomes
        /// a faulted task. The try blocks above then catch it when they await, rather than it
        /// escaping at the call site.
        /// </summary>
        private async Task<ActionResult> ExecuteAction(IExecutableAction action, IActionContext context)
        {
            return await action.Action(context);
        }

        /// <summary>
        /// This overload has no partition argument; it logs the plan start and enqueues the
        /// starting action with partition 0.
        /// </summary>
        public async Task ScheduleAction(Guid tenantId, int customerId, IExecutableActionPlan actionPlan, IActionContext context)
        {
            _log.LogInformation("Scheduling action plan {0}", actionPlan.Name);
            await context.LogStartActionPlan(customerId, 0);
            await ScheduleAction(tenantId, customerId, 0, actionPlan.StartingAction, context);
        }

        /// <summary>
        /// This is the item carried through the channel. Its context is shared by reference with
        /// every follow-up enqueued from it.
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
