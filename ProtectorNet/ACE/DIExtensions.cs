/*
 * Wires the action engine into the host in three steps. AddAce binds the scheduler settings from
 * configuration and registers the engine's services, some as shared singletons and some created
 * fresh on each resolution. UseACE and ScheduleTimerTriggers then resolve services from the built
 * container, so AddAce must run first. UseACE starts the action scheduler in the background, and
 * ScheduleTimerTriggers hands each enabled timer trigger of each selected tenant to the timer
 * scheduler. ScheduleTimerTriggers also resolves tenant configuration, tenant database lookup and
 * other services that AddAce does not register, so those must already be in the container.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorLibrary.Common.Linking;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Alarm.Abstract;

using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Database.SQL.Abstract;

using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using Microsoft.Extensions.Configuration;
using ProtectorNet.ACE.Parsers.JsonActionPlanParser;
using ProtectorNet.ACE.ActionVariables.TaskVariables;
using Microsoft.AspNetCore.Http;
using ProtectorNet.ACE.Logging;
using ProtectorNet.ACE.Abstract;
using System.Timers;
using ProtectorNet.ACE.Parsers;
using Microsoft.AspNetCore.Builder;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Hosting;
using ProtectorNet.Db;

using ProtectorNet.Lockset.Schlage.Common.Net.HID.Utilities;
using ProtectorNet.Linking.PanelCommunicator;
using ProtectorNet.Controllers.Gen1.Receivers;
using ProtectorNet.Controllers.Gen1.Setup;
using ProtectorNet.Controllers.Gen1.Users;
using ProtectorNet.Controllers.Gen1.Auth;
using ProtectorNet.Security;
using ProtectorNet.Linking.Server;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.CommonActors;

namespace ProtectorNet.ACE
{
    public static class DIExtensions
    {
        public static IServiceCollection AddAce(this IServiceCollection serviceCollection, IConfiguration config)
        {
            var actionSchedulerSettings = new ActionSchedulerConfig();
            // Copies the "actionSchedulerSettings" configuration section onto the object; absent
            // keys keep the object's defaults, and registering this one instance gives every
            // consumer the same values.
            config.Bind("actionSchedulerSettings", actionSchedulerSettings);
            serviceCollection.AddSingleton(actionSchedulerSettings);
            serviceCollection.AddSingleton<ITimerScheduler, TimerScheduler>();
            serviceCollection.AddTransient<ILinkingManager, LinkingManager>();
            serviceCollection.AddSingleton<IGlobalVariableManager, GlobalVariableManager>();
            serviceCollection.AddTransient<IPanelCommunicator, PanelCommunicator>();

            serviceCollection.AddSingleton<IActionScheduler, ActionScheduler>();
            // As a singleton, the locator's assembly scan and feature filtering run once, on first
            // resolution, and the resulting registry is shared from then on.
            serviceCollection.AddSingleton<IActionLocator, ActionLocator>();
            serviceCollection.AddTransient<ILinkingDataManager, LinkingDataManager>();
            serviceCollection.AddTransient<ILinkingLoggingManager, LinkingLoggingManager>();
            serviceCollection.AddSingleton<ISubscribedTriggerManager, SubscribedTriggerManager>();
            serviceCollection.AddTransient<ILinkingCachedDataManager, LinkingCachedDataManager>();
            serviceCollection.AddTransient<IVariableParser, DefaultVariableParser>();
            serviceCollection.AddTransient<IActionBinder, ActionBinder>();

            return serviceCollection;
        }

        public static IApplicationBuilder UseACE(this IApplicationBuilder appBuilder)
        {

            var actionScheduler = appBuilder.ApplicationServices.GetRequiredService<IActionScheduler>();
            if (actionScheduler == null) throw new Exception("ACE not registered.  Please call AddAce before calling UseACE");
            // Start runs on a thread-pool thread, so UseACE returns without waiting for the
            // scheduler to come up.
            Task.Run(new Action(() => actionScheduler.Start()));

            return appBuilder;

        }

        public static void ScheduleTimerTriggers(this IApplicationBuilder appBuilder)
        {
            var taskManager = appBuilder.ApplicationServices.GetRequiredService<ITaskManager>();
            var _configManager = appBuilder.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
            var _tenantDatabaseLocator = appBuilder.ApplicationServices.GetRequiredService<ITenantDatabaseLocator>();
            var _db = appBuilder.ApplicationServices.GetRequiredService<IDatabaseOperations>();
            var _linkingManager = appBuilder.ApplicationServices.GetRequiredService<ILinkingManager>();
            var _timerScheduler = appBuilder.ApplicationServices.GetRequiredService<ITimerScheduler>();

            // In multi-tenant mode every enabled tenant is processed; otherwise the list holds
            // only the default tenant.
            var customerConfigs = _configManager.MultiTenantMode ? _configManager.GetEnabledTenants().ToList() : new List<TenantConfig> { _configManager.GetDefaulTenant() };
            foreach (var customerConfig in customerConfigs)
            {
                // Each tenant's database context is opened, queried and disposed before the loop
                // moves to the next tenant.
                using (var partitionCtx = _tenantDatabaseLocator.LocateDatabase(customerConfig.Id).Result)
                {
                    // Only timer triggers that are not disabled are picked, and ToList reads them
                    // before the context is disposed.
                    var enabledTimerTriggers = partitionCtx.ActionPlanTriggers.Where(a => a.TriggerType == ActionTriggerType.Timer && a.Disabled == false).ToList();

                    foreach (var trigger in enabledTimerTriggers)
                    {
                        // Triggers are scheduled under the tenant's Id, the same value used to
                        // locate that tenant's database.
                        _timerScheduler.Schedule(customerConfig.Id, trigger);
                    }
                }
            }


        }
    }
}
