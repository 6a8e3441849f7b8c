/*
 * Registers the web push data manager, the message queue and the sink as single shared instances.
 * The sink is added under INotificationSink, so it joins any other sinks registered under that
 * interface.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;
using ProtectorNet.WebPush;

namespace ProtectorNet.Notifications.Sinks.WebPush
{
    public static class DIExtensions
    {
        public static IServiceCollection AddWebPushSink(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IWebPushDataManager, WebPushDataManager>();
            serviceCollection.AddSingleton<IWebPushMessageQueue, WebPushMessageQueue>();

            serviceCollection.AddSingleton<INotificationSink, NCEWebPushSink>();

            return serviceCollection;
        }
    }
}
