/*
 * Registers the status tracker and the device feature cache as singletons, so one cache instance
 * is shared by every consumer, and returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.StatusManager;

public static class DIExtensions
{
    public static IServiceCollection AddStatusTracker(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IStatusTracker, LocalStatusTracker>();
        serviceCollection.AddSingleton<IDeviceFeatureCache, DeviceFeatureCache>();

        return serviceCollection;
    }
}
