/*
 * Registers the Windows implementations of the date/time, network, system, service management,
 * server statistics and Postgres backup abstractions as singletons, so each interface resolves to
 * one shared instance per service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Windows.Services;

namespace ProtectorNet.Native.Windows
{
    public static class DIExtensions
    {
        public static IServiceCollection AddWindowsSettings(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IDateTimeConfig, WindowsDateTimeConfig>();
            serviceCollection.AddSingleton<INetworkConfig, WindowsNetworkConfig>();
            serviceCollection.AddSingleton<ISystemManager, WindowsSystemManager>();
            serviceCollection.AddSingleton<IServiceManager, WindowsServiceManager>();
            serviceCollection.AddSingleton<IServerStats, WindowsServerStats>();
            serviceCollection.AddSingleton<IPostgresBackup, WindowsPostgresBackup>();

            // Returning the same collection lets further registrations be chained onto this call.
            return serviceCollection;
        }
    }
}
