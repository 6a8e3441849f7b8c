/*
 * Registers the cloud licensing services. The manager, director, calculator, add-on key parser and
 * key generator are transient, so each resolution builds a new instance. The server identifier and
 * web address helper are singletons that every consumer shares.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Cloud;
using ProtectorNet.Licensing.Cloud.Helpers;
using ProtectorNet.MultiTenant.Abstract;


namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddCloudLicensing(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<ILicenseManager, CloudLicenseManager>();
            serviceCollection.AddTransient<ILicenseDirector, CloudLicenseDirector>();
            serviceCollection.AddTransient<ILicenseCalculator, CloudLicenseCalculator>();
            serviceCollection.AddTransient<LicenseAddonKeyParser>();
            serviceCollection.AddTransient<LicenseKeyGenerator>();
            serviceCollection.AddSingleton<IServerIdentifier, CloudServerIdentifier>();

            serviceCollection.AddSingleton<IWebAddressHelper, WebAddressHelper>();

            // Returning the same collection lets callers chain further registrations.
            return serviceCollection;
        }
    }
}
