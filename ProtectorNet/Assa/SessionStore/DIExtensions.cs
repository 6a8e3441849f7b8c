/*
 * Registers the DSR session, access-point link, schedule and notification services as singletons,
 * then offers two startup hooks on the application builder. UseDSRLogs resolves the notification
 * processor so that a missing registration fails at startup. UpdateHolidays asks the task manager
 * to run the holiday update daily, once with an empty tenant id or once per enabled tenant.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using CMNAct=ProtectorNet.CommonActors;
namespace ProtectorNet.Assa.SessionStore
{
    public static class DIExtensions
    {
        /// <summary>
        /// One instance of each service is shared by all consumers, and the collection is returned
        /// so that further registrations can be chained.
        /// </summary>
        public static IServiceCollection AddDSRSessionStore(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IDSRSessionStore, DSRSessionStore>();
            serviceCollection.AddSingleton<IDSRAccessPointLink, DSRAccessPointLink>();
            serviceCollection.AddSingleton<IOdysseyDSRLink, OdysseyDSRLinkMethods>();
            serviceCollection.AddSingleton<ICommonLinkers, CommonLinkerMethods>();
            serviceCollection.AddSingleton<IDSRScheduleHelper, DSRScheduleHelper>();
            serviceCollection.AddSingleton<IDSRNotificationProcessor, DSRNotificationProcessor>();
            serviceCollection.AddSingleton<DSRSessionLoader>();
            return serviceCollection;
        }

        public static IApplicationBuilder UseDSRLogs(this IApplicationBuilder appBuilder)
        {
            var serviceScope = appBuilder.ApplicationServices.CreateScope();
            // GetRequiredService throws when the service is not registered, so startup stops here,
            // and the singleton is built now rather than on first use.
            var notificationProcessor = serviceScope.ServiceProvider.GetRequiredService<IDSRNotificationProcessor>();
            if (notificationProcessor == null)
                throw new Exception("Task Manager is not registed in Dependency Injection");
            return appBuilder;
        }
        public static async Task<IApplicationBuilder> UpdateHolidays(this IApplicationBuilder appBuilder)
        {
            var scope = appBuilder.ApplicationServices.CreateScope();
            var multiTenantConfigurationManager = scope.ServiceProvider.GetRequiredService<CMNAct.IMultiTenantConfigurationManager>();
            var odysseyDsrLinkMethod = scope.ServiceProvider.GetRequiredService<IOdysseyDSRLink>();
            // The task manager comes from the root provider, while the other services come from
            // the scope created above.
            var taskManager = appBuilder.ApplicationServices.GetRequiredService<ITaskManager>();
            DayOfWeekMultiSelection allDow = DayOfWeekMultiSelection.All;
            // With multi-tenant mode off, one task is scheduled, with Guid.Empty passed as the
            // tenant id.
            if (!multiTenantConfigurationManager.MultiTenantMode)
            {
#pragma warning disable CS8604 // Possible null reference argument.
                // UpdateHolidaysToDSR is invoked while scheduling, and its return value is what
                // Schedule receives. The task recurs every day on every weekday.
                taskManager.Schedule("***DSR Holiday Schedule Task***", TimeZoneInfo.Local, allDow, 0, 0,
                    TimeSpan.FromDays(1), TaskType.System, odysseyDsrLinkMethod.UpdateHolidaysToDSR
                    (Guid.Empty));
#pragma warning restore CS8604 // Possible null reference argument.
            }
            else
            {
                // If no tenants are enabled, nothing is scheduled. Each tenant's task is named
                // with its tenant id, as the task manager keeps one task per name.
                var tenants = multiTenantConfigurationManager.GetEnabledTenants();
                foreach (var tenant in tenants)
                {
#pragma warning disable CS8604 // Possible null reference argument.
                    taskManager.Schedule($"***DSR Holiday Schedule Task*** {tenant.Id}",
                        TimeZoneInfo.Local, allDow, 0, 0, TimeSpan.FromDays(1), TaskType.System, odysseyDsrLinkMethod.UpdateHolidaysToDSR
                        (tenant.Id));
#pragma warning restore CS8604 // Possible null reference argument.
                }
            }
            return appBuilder;
        }
    }
}
