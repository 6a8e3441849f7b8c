/*
 * Wires the biometrics module into an ASP.NET Core host in two steps. AddBiometricIntegrations
 * registers the factories and the session-refresh service, then lets each integration module add
 * its own services. UseBiometricIntegrationsAsync later awaits each module's startup against the
 * built application. Both methods share the static _modules bag, so modules added during
 * registration are also started in the pipeline. The bag lives for the whole process, and
 * registration has to run before startup.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Factories;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Factories;
using ProtectorNet.Biometrics.Services;
using ProtectorNet.Biometrics.Suprema.Modules;
using System.Collections.Concurrent;

namespace ProtectorNet.Biometrics.Extentions;

/// <summary>
/// Provides extension methods for registering and starting biometric integration
/// modules (e.g. Suprema) in an ASP.NET Core application.
/// </summary>
public static class IntegrationExtentions
{
    // --- Static Members (underscore + lower camelCase) ---
    private static readonly ConcurrentBag<IIntegrationModule> _modules = new ConcurrentBag<IIntegrationModule>();

    /// <summary>
    /// Registers all known biometric integration modules with the specified service collection.
    /// </summary>
    /// <param name="services">The service collection to which integration services should be added.</param>
    /// <returns>
    /// The same <see cref="IServiceCollection"/> instance so calls may be chained.
    /// </returns>
    public static IServiceCollection AddBiometricIntegrations(this IServiceCollection services)
    {
        // Register singleton factories
        services.AddSingleton<IBiometricFactory, BiometricUserFactory>();

        // Register device configurator factory (scoped)
        services.AddScoped<IBiometricDeviceConfigFactory, DeviceConfiguratorFactory>();

        // Register api client factory (singleton)
        services.AddSingleton<IBiometricApiClientFactory, BiometricApiClientFactory>();

        //Register user factory, which creates user handlers
        services.AddScoped<IBiometricFactory, BiometricUserFactory>();

        // register refresher service (scoped)
        services.AddScoped<ISessionRefresherService, SessionRefreshService>();

        // Modules to add
        _modules.Add(new SupremaIntegrationModule()); // Default

        //Add modules
        foreach (var module in _modules)
        {
            // Modules write into the same collection the factories above were added to, and all of
            // it has to be in place before the service provider is built.
            module.RegisterServices(services);
        }

        return services;
    }

    /// <summary>
    /// Starts all registered integration modules' background services and long-running
    /// services within the application's pipeline.
    /// </summary>
    /// <param name="app">The <see cref="IApplicationBuilder"/> instance for configuring the application's request pipeline.</param>
    /// <returns>
    /// A <see cref="Task"/> that completes when all modules have been started.
    /// </returns>
    public static async Task<IApplicationBuilder> UseBiometricIntegrationsAsync(this IApplicationBuilder app)
    {
        //Run services
        foreach (var module in _modules)
            await module.StartServicesAsync(app);

        // Modules start one after another, in whatever order the bag enumerates them, and each is
        // awaited before the next. An exception from one module stops the remaining ones from
        // starting.
        return app;
    }
}
