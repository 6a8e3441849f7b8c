/*
 * Registers a single shared local task manager, starts it from the request pipeline and schedules
 * two daily system cleanup jobs on it. AddLocalTaskManager has to run before UseLocalTaskManager,
 * and the manager has to be running before ScheduleTasks; otherwise Schedule only logs a warning
 * and returns null. Start is queued on the thread pool and is not awaited.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Database.SQL;
using ProtectorNet.Holidays;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using System;
using System.Threading.Tasks;

namespace ProtectorNet
{
	public static partial class DIExtensions
	{
		public static IServiceCollection AddLocalTaskManager(this IServiceCollection services)
		{
			services.AddSingleton<ITaskManager, LocalTaskManager>();
			return services;
		}

		public static IApplicationBuilder UseLocalTaskManager(this IApplicationBuilder appBuilder)
		{
			ITaskManager taskScheduler = appBuilder.ApplicationServices.GetRequiredService<ITaskManager>();
			if (taskScheduler == null)
			{
				throw new Exception("TaskScheduler not registered.  Please call AddLocalTaskManager before calling UseLocalTaskManager");
			}

			// Start is queued on the thread pool and not awaited, so this method returns without
			// waiting for it.
			Task.Run(() => taskScheduler.Start());
			return appBuilder;
		}

		public static void ScheduleTasks(this IApplicationBuilder appBuilder)
		{
			ITaskManager taskManager = appBuilder.ApplicationServices.GetRequiredService<ITaskManager>();
			IMultiTenantConfigurationManager mtm = appBuilder.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
			ITenantDatabaseLocator databaseLocator = appBuilder.ApplicationServices.GetRequiredService<ITenantDatabaseLocator>();
			IDatabaseOperations dbOperations = appBuilder.ApplicationServices.GetRequiredService<IDatabaseOperations>();
			IHolidayGenerator holidayGenerator = appBuilder.ApplicationServices.GetRequiredService<IHolidayGenerator>();
			// With every day selected, the first and each later run is midnight local time.
			DayOfWeekMultiSelection daysOfWeek = DayOfWeekMultiSelection.AllDays;

			// This job runs at 00:00 local time with a one-day repeat. The value 2 is passed to
			// ClearOldOTR as the age in days, so OTR rows older than two days before the run's UTC
			// time are purged.
			taskManager.Schedule(
				"***System OTR Task***",
				TimeZoneInfo.Local,
				daysOfWeek,
				0,
				0,
				TimeSpan.FromDays(1),
				TaskType.System,
				SystemTasks.ClearOldOTR(mtm, databaseLocator, dbOperations, 2)
				);

			// This job uses the same schedule and the same two-day cutoff. It refreshes holiday
			// times before the old holidays are purged.
			taskManager.Schedule(
				"***System Holiday Task***",
				TimeZoneInfo.Local,
				daysOfWeek,
				0,
				0,
				TimeSpan.FromDays(1),
				TaskType.System,
				SystemTasks.ClearOldHolidays(holidayGenerator, mtm, databaseLocator, dbOperations, 2)
				);
		}

	}
}
