/*
 * AddAce binds the scheduler and limits settings once into singleton objects and registers the
 * engine's services. UseACE and ScheduleTimerTriggers then run against the built provider, so
 * AddAce must come first. UseACE starts the action scheduler on a thread-pool task and returns
 * without waiting for it. ScheduleTimerTriggers walks the enabled tenants, or only the default
 * tenant outside multi-tenant mode, reads each tenant's enabled timer triggers from its own
 * database and hands them to the singleton timer scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Linking.PanelCommunicator;

namespace ProtectorNet.ACE;

public static partial class DIExtensions
{
    public static IServiceCollection AddAce(this IServiceCollection serviceCollection, IConfiguration config)
    {
        // Bind fills the object once at startup; a missing section leaves the defaults, and later
        // configuration changes are not seen by the registered instance.
        var actionSchedulerConfig = new ActionSchedulerConfig();
        config.Bind("actionSchedulerSettings", actionSchedulerConfig);
        serviceCollection.AddSingleton(actionSchedulerConfig);

        var aceLimitsConfig = new ACELimitsConfig();
        // ActionLocator reads DisabledActions from this instance when it is first built.
        config.Bind("ActionControlEngine:Limits", aceLimitsConfig);
        serviceCollection.AddSingleton(aceLimitsConfig);

        serviceCollection.AddSingleton<ITimerScheduler, TimerScheduler>();

        serviceCollection.AddTransient<ILinkingManager, ProtectorNet.Linking.Server.LinkingManager>();
        serviceCollection.AddSingleton<IGlobalVariableManager, ProtectorLibrary.Common.Linking.GlobalVariableManager>();
        serviceCollection.AddTransient<IPanelCommunicator, ProtectorNet.Linking.PanelCommunicator.PanelCommunicator>();

        serviceCollection.AddSingleton<IActionScheduler, ActionScheduler>();

        // Singleton, so the assembly scan and filtering in ActionLocator run once per provider.
        serviceCollection.AddSingleton<IActionLocator, ActionLocator>();
        serviceCollection.AddTransient<ILinkingDataManager, LinkingDataManager>();

        serviceCollection.AddTransient<ILinkingLoggingManager, ProtectorNet.ACE.Logging.LinkingLoggingManager>();
        serviceCollection.AddSingleton<ISubscribedTriggerManager, SubscribedTriggerManager>();
        serviceCollection.AddSingleton<ILinkingCachedDataManager, LinkingCachedDataManager>();
        serviceCollection.AddTransient<IVariableParser, ActionVariables.DefaultVariableParser>();
        serviceCollection.AddTransient<IActionBinder, ActionVariables.ActionBinder>();
        
        return serviceCollection;
    }

    public static IApplicationBuilder UseACE(this IApplicationBuilder appBuilder)
    {
        var scheduler = appBuilder.ApplicationServices.GetRequiredService<IActionScheduler>();
        if(scheduler == null)
            throw new Exception("ACE not registered.  Please call AddAce before calling UseACE");

        // Any exception thrown by Start stays on the discarded task and does not reach UseACE's
        // caller.
        Task.Run(()=>scheduler.Start());
        return appBuilder;
    }

    public static void ScheduleTimerTriggers(this IApplicationBuilder appBuilder)
    {
        var taskMgr = appBuilder.ApplicationServices.GetRequiredService<TaskManager.ITaskManager>();
        var mtcfgmgr = appBuilder.ApplicationServices.GetRequiredService<CommonActors.IMultiTenantConfigurationManager>();
        var dbLocator = appBuilder.ApplicationServices.GetRequiredService<MultiTenant.Database.ITenantDatabaseLocator>();
        var dbops = appBuilder.ApplicationServices.GetRequiredService<Database.SQL.IDatabaseOperations>();

        var linkingMgr = appBuilder.ApplicationServices.GetRequiredService<ACE.Server.ILinkingManager>();
        var timerscheduler = appBuilder.ApplicationServices.GetRequiredService<ITimerScheduler>();

        var customers = mtcfgmgr.MultiTenantMode ? mtcfgmgr.GetEnabledTenants().ToList() : new List<CommonActors.TenantConfig>(new[] { mtcfgmgr.GetDefaulTenant(null) });

        foreach (var customer in customers)
        {
            // The tenant database is awaited synchronously and disposed at the end of each loop
            // pass.
            using var db = dbLocator.LocateDatabase(customer.Id).Result;

            // ToList runs the query before scheduling, so only triggers that are timers and not
            // disabled are passed on.
            var timerTriggers =
                db.ActionPlanTriggers
                .Where(a => a.TriggerType == ACETriggerType.Timer && a.Disabled == false)
                .ToList();

            foreach (var trigger in timerTriggers)
                timerscheduler.Schedule(customer.Id, trigger);
        }
    }
}
