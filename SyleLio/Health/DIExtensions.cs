/*
 * Registers the health tracker and its settings manager as singletons, and at application startup
 * loads the saved settings of every enabled tenant into the manager before starting the tracker.
 * UseHealthTracker therefore needs AddHealthTracker and a multi-tenant configuration manager in
 * the container, or GetRequiredService throws.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Abstract;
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

            return serviceCollection;
        }

        public static IApplicationBuilder UseHealthTracker(this IApplicationBuilder app)
        {
            var settingsManager = app.ApplicationServices.GetRequiredService<IHealthSettingsManager>();
            var tracker = app.ApplicationServices.GetRequiredService<IHealthTracker>();

            var tenancy = app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();

            var enabledTenants = tenancy.GetEnabledTenants();
            // Each tenant load is blocked on with Wait, one after another, so the tracker starts
            // only once all enabled tenants' settings are cached.
            foreach (var tenant in enabledTenants)
                settingsManager.LoadTenant(tenant.Id).Wait();

            // Blocking here as well means pipeline setup goes on only after Start has completed.
            tracker.Start().Wait();

            return app;
        }
    }
}
