/*
 * Registers the cloud licensing services in the dependency-injection container and returns the
 * same collection so that calls can be chained.
 */
namespace ProtectorNet;

using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Cloud;
using ProtectorNet.Licensing.Cloud.Helpers;

public static partial class DIExtensions
{
    public static IServiceCollection AddCloudLicensing(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<ILicenseManager, CloudLicenseManager>();
        serviceCollection.AddTransient<ILicenseDirector, CloudLicenseDirector>();
        serviceCollection.AddTransient<ILicenseCalculator, CloudLicenseCalculator>();
        serviceCollection.AddTransient<LicenseAddonKeyParser>();
        serviceCollection.AddTransient<LicenseKeyGenerator>();
        // The server identifier and the web address helper are singletons shared across the app,
        // while the licensing classes above are transient and built anew on each resolution.
        serviceCollection.AddSingleton<IServerIdentifier, CloudServerIdentifier>();
        serviceCollection.AddSingleton<IWebAddressHelper, WebAddressHelper>();

        return serviceCollection;
    }
}
