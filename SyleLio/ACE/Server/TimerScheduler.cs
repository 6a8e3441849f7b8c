/*
 * Registers action plan triggers as periodic jobs with the task manager and cancels them by id.
 * Each job's id joins the tenant id and trigger id with "::". When a job fires, it opens a fresh
 * DI scope and asks the linking manager to trigger the plan as a system event.
 */
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.TaskManager;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.ACE.Server
{
    public class TimerScheduler: ITimerScheduler
    {
        private readonly ITaskManager _taskManager;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<TimerScheduler> _logger;

        public TimerScheduler(
            ITaskManager taskManager,
            IServiceScopeFactory serviceScopeFactory,
            ILogger<TimerScheduler> logger)
        {
            _taskManager = taskManager;
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        public void Cancel(string id)
        {
            // The id must match the "<tenantId>::<triggerId>" key that Schedule builds.
            _taskManager.Cancel(id);
        }

        public void Schedule(Guid tenantId, ActionPlanTrigger trigger)
        {
            try
            {
                // StartHour and StartMinute must have values, because .Value throws otherwise and
                // the catch below turns that into a logged error. A null or zero Interval is not
                // greater than 0, so it gives TimeSpan.Zero.
                _taskManager.Schedule($"{tenantId.ToString()}::{trigger.Id.ToString()}", SystemTimeZoneHelper.FindTimeZoneByStandardName(trigger.TimeZone), trigger.Days, trigger.StartHour.Value, trigger.StartMinute.Value, trigger.Interval > 0 ? TimeSpan.FromMinutes(trigger.Interval.Value) : TimeSpan.Zero, TaskType.Linking, async (ITaskManagerHandle handle) =>
                {
                    // A new scope per firing gives each run its own scoped services, which are
                    // disposed when the run ends.
                    try
                    {
                        using (IServiceScope scope = _serviceScopeFactory.CreateScope())
                        {
                            ILinkingManager linkingManager = scope.ServiceProvider.GetRequiredService<ILinkingManager>();

                            await linkingManager.TriggerSystem(tenantId, trigger.CustomerId, trigger.PartitionId, trigger.ActionPlanId, trigger.Logging, SystemTriggers.System);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Failed to run trigger timer: {0}", ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the trigger stays unscheduled.
                _logger.LogError("Failed to schedule trigger timer: {0}", ex.Message);
            }
        }
    }
}
