/*
 * Registers the licensing implementations against their interfaces, or as themselves for the
 * concrete helpers, in one extension call on the service collection.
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
        // Singleton, so every consumer shares one server identifier for the container's lifetime;
        // all other registrations build a new instance per resolution.
        serviceCollection.AddSingleton<IServerIdentifier, DeployedServerIdentifier>();
        serviceCollection.AddTransient<RecordingKeyGenerator>();
        serviceCollection.AddTransient<RequestLic>();
        return serviceCollection;
    }
}
