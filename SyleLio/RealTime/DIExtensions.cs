/*
 * Registers the realtime services with dependency injection and returns the same collection so
 * calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.RealTime
{
    public static class DIExtensions
    {
        public static IServiceCollection AddSignalRSession(this IServiceCollection serviceCollection)
        {
            // Singleton so that every short-lived hub instance reads and writes the same set of
            // sessions.
            serviceCollection.AddSingleton<IRealtimeSessionStore, SignalRSessionStore>();
            serviceCollection.AddSingleton<IRealtimeStatusSubscriber, SignalRStatusSubscriber>();
            serviceCollection.AddTransient<IRealtimeCommunicator, RealtimeCommunicator>();
            serviceCollection.AddHostedService<SignalRStatusEmitter>();

            return serviceCollection;
        }
    }

}
