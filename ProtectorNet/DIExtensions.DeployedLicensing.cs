/*
 * Registers the deployed licensing services: the manager, director, calculator and key helpers are
 * transient, so each resolution builds a new instance, while the server identifier is one
 * singleton shared across the container.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Deployed;

namespace ProtectorNet;

public static partial class DIExtensions
{
    public static IServiceCollection AddDeployedLicensing(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<ILicenseManager, DeployedLicenseManager>();
        serviceCollection.AddTransient<ILicenseDirector, DeployedLicenseDirector>();
        serviceCollection.AddTransient<ILicenseCalculator, DeployedLicenseCalculator>();
        serviceCollection.AddTransient<LicenseAddonKeyParser>();
        serviceCollection.AddTransient<LicenseKeyGenerator>();


        serviceCollection.AddSingleton<IServerIdentifier, DeployedServerIdentifier>();
        // Returns the same collection so registrations can be chained.
        return serviceCollection;
    }
}
