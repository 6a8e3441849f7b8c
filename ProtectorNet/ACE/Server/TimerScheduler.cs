/*
 * Schedules and cancels recurring timers for action plan triggers through a task manager. Schedule
 * turns a trigger's time zone, days, start time and interval into a linking task. Each time the
 * task fires, it opens a fresh service scope, resolves a linking manager and runs the trigger's
 * action plan as a system trigger. Errors raised while scheduling or while running the task are
 * logged and not rethrown.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Linking;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.TaskManager;

namespace ProtectorNet.ACE.Server
{
    public class TimerScheduler: ITimerScheduler
    {
        private readonly ITaskManager _taskManager;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<TimerScheduler> _logger;
        public TimerScheduler(ITaskManager taskManager, IServiceScopeFactory serviceScopeFactory, ILogger<TimerScheduler> logger)
        {
            _taskManager = taskManager;
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        /// <summary>
        /// The id must be in the same tenant id and trigger id form that Schedule builds, or no
        /// task will match it.
        /// </summary>
        public void Cancel(string id)
        {
            _taskManager.Cancel(id);
        }

        public void Schedule(Guid tenantId, ActionPlanTrigger trigger)
        {
            // A null or non-positive interval becomes TimeSpan.Zero, while a value such as 15
            // becomes a 15-minute TimeSpan.
            try
            {
                // The task id is the tenant id and trigger id joined by "::", which is the same
                // key that Cancel expects. StartHour and StartMinute must be set, or .Value
                // throws; that error is caught and only logged.
                _taskManager.Schedule($"{tenantId.ToString()}::{trigger.Id}",
                    SystemTimeZoneHelper.FindTimeZoneByStandardName(trigger.TimeZone), trigger.Days, trigger.StartHour.Value, trigger.StartMinute.Value,
                    trigger.Interval == null || trigger.Interval <= 0 ? TimeSpan.Zero : TimeSpan.FromMinutes((double)trigger.Interval), TaskType.Linking,
                    new Action<ITaskManagerHandle>(async (handle) =>
                    {
                        // The async lambda is passed as an Action, so the task manager cannot
                        // await it, and this catch is the only handler for its errors.
                        try
                        {
                            // Each run gets its own scope, so its scoped services are disposed
                            // once TriggerSystem completes.
                            using var scope = _serviceScopeFactory.CreateScope();
                            var linkingManager = scope.ServiceProvider.GetRequiredService<ILinkingManager>();
                            await linkingManager.TriggerSystem(tenantId, trigger.CustomerId, trigger.PartitionId, trigger.ActionPlanId, trigger.Logging, SystemTriggers.System);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("Failed to run trigger timer: {0}", ex.Message);
                        }
                    }));
            }catch(Exception ex)
            {
                _logger.LogError("Failed to schedule trigger timer: {0}", ex.Message);
            }
        }
    }
}
