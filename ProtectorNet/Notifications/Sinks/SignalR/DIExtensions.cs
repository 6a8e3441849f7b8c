/*
 * Registers the SignalR sink as a singleton INotificationSink, so one instance and its shutdown
 * flag serve every notification the application processes.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.RealTime;

namespace ProtectorNet.Notifications.Sinks.SignalR
{
    
    public static class DIExtensions
    {
        public static IServiceCollection AddSignalRSink(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<INotificationSink, NCESignalRSink>();
            return serviceCollection;
        }
        
    }
}
