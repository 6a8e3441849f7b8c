/*
 * Wires the scheduler into the host in three steps. AddLocalTaskManager registers one shared
 * LocalTaskManager as ITaskManager, UseLocalTaskManager starts it, and
 * ScheduleTasks registers the two daily system jobs. All three resolve the same singleton from
 * ApplicationServices. Schedule only takes effect once Start has set IsRunning; before that it
 * logs a warning and returns null.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Holidays;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddLocalTaskManager(this IServiceCollection services)
        {
            // Registered as a singleton so every caller shares one in-memory task store and one
            // cleanup timer.
            services.AddSingleton<ITaskManager, LocalTaskManager>();
            return services;
        }

        public static IApplicationBuilder UseLocalTaskManager(this IApplicationBuilder appBuilder)
        {
            var taskScheduler = appBuilder.ApplicationServices.GetRequiredService<ITaskManager>();
            if (taskScheduler == null)
                throw new Exception("TaskScheduler not registered.  Please call AddLocalTaskManager before calling UseLocalTaskManager");

            // Started before this returns: the timer triggers scheduled next are ignored while it is not running.
            taskScheduler.Start().Wait();

            return appBuilder;
        }

        public static void ScheduleTasks(this IApplicationBuilder appBuilder)
        {
            var logger = appBuilder.ApplicationServices.GetRequiredService<ILogger<LocalTaskManager>>();
            var scheduler = appBuilder.ApplicationServices.GetRequiredService<ITaskManager>();

            var mtm = appBuilder.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
            var databaseLocator = appBuilder.ApplicationServices.GetRequiredService<ITenantDatabaseLocator>();
            var dbOperations = appBuilder.ApplicationServices.GetRequiredService<IDatabaseOperations>();
            var holidayGenerator = appBuilder.ApplicationServices.GetRequiredService<IHolidayGenerator>();

            // All seven flags are set, so the jobs may run on every day of the week.
            DayOfWeekMultiSelection dow = DayOfWeekMultiSelection.Sunday |
                DayOfWeekMultiSelection.Monday |
                DayOfWeekMultiSelection.Tuesday |
                DayOfWeekMultiSelection.Wednesday |
                DayOfWeekMultiSelection.Thursday |
                DayOfWeekMultiSelection.Friday |
                DayOfWeekMultiSelection.Saturday;

            // Each job has a fixed id and runs at midnight (hour 0, minute 0) in the server's
            // local zone, repeating daily. The last argument, 2, puts the purge cut-off two days
            // before the run.
            scheduler.Schedule(
                "***System OTR Task***",
                TimeZoneInfo.Local,
                dow,
                0,
                0,
                TimeSpan.FromDays(1),
                TaskType.System,
                SystemTasks.ClearOldOTR(mtm, databaseLocator, dbOperations, logger, 2));

            scheduler.Schedule(
                "***System Holiday Task***",
                TimeZoneInfo.Local,
                dow,
                0,
                0,
                TimeSpan.FromDays(1),
                TaskType.System,
                SystemTasks.ClearOldHolidays(holidayGenerator, mtm, databaseLocator, dbOperations, logger, 2));
        }
    }
}
