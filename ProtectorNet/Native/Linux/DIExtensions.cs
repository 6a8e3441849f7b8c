using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Linux.Services;

namespace ProtectorNet.Native.Linux;

/// <summary>
///     Service extensions for dependency injection
/// </summary>
public static class DIExtensions
{
    /// <summary>
    ///     Add's the OS Specific services and Classes to SyleLio
    /// </summary>
    /// <param name="serviceCollection"></param>
    /// <returns></returns>
    public static IServiceCollection AddLinuxSettings(this IServiceCollection serviceCollection)
    {
        // Every service is registered as a singleton, so LinuxDateTimeConfig and
        // LinuxSystemManager get one shared ISystemManager. The ISystemManager used by
        // LinuxDateTimeConfig must be registered here for the date and time calls to resolve.
        serviceCollection.AddSingleton<IDateTimeConfig, LinuxDateTimeConfig>();
        serviceCollection.AddSingleton<INetworkConfig, LinuxNetworkConfig>();
        serviceCollection.AddSingleton<ISystemManager, LinuxSystemManager>();
        serviceCollection.AddSingleton<IServiceManager, SystemdServiceManager>();
        serviceCollection.AddSingleton<IServerStats, LinuxServerStats>();
        serviceCollection.AddSingleton<IPostgresBackup, LinuxPostgresBackup>();
        return serviceCollection;
    }
}
