/*
 * Wires health monitoring into the host. At service registration it adds the health tracker, the
 * settings manager and the software version tracker as singletons. At application startup it fills
 * the settings cache for every enabled tenant before it starts the tracker.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Health.Abstract;
using System;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Health
{
    public static class DIExtensions
    {
        public static IServiceCollection AddHealthTracker(this IServiceCollection serviceCollection)
        {
            AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(x => x.GetTypes())
                .Where(x => !x.IsInterface && !x.IsAbstract && (typeof(IHealthAction).IsAssignableFrom(x) || typeof(IHealthIssue).IsAssignableFrom(x)))
                .Distinct()
                .Select(e => serviceCollection.AddTransient(e));

            serviceCollection.AddSingleton<IHealthTracker, HealthTracker>();
            serviceCollection.AddSingleton<IHealthSettingsManager, HealthSettingsManager>();
            serviceCollection.AddSingleton<SoftwareVersionTracker>();

            return serviceCollection;
        }

        public static IApplicationBuilder UseHealthTracker(this IApplicationBuilder app)
        {
            var settingsManager = app.ApplicationServices.GetRequiredService<IHealthSettingsManager>();
            var healthTracker = app.ApplicationServices.GetRequiredService<IHealthTracker>();
            var multiTenantConfigManager = app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();

            var tenants = multiTenantConfigManager.GetEnabledTenants();
            // Each tenant load is waited on in turn, so startup blocks until every enabled
            // tenant's settings are read, defaulted and cached. An exception from any load
            // surfaces here and stops both the remaining tenants and the tracker start.
            foreach (var tenant in tenants)
                settingsManager.LoadTenant(tenant.Id).Wait();

            healthTracker.Start().Wait();

            return app;
        }
    }
}
