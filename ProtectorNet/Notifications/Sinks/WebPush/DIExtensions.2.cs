/*
 * Registers the web push data manager, message queue and sink as singletons, so one sink, one
 * buffer and one set of per-host send queues serve the whole application.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Notifications;
using ProtectorNet.WebPush;

namespace ProtectorNet.Notifications.Sinks.WebPush
{
    public static class DIExtensions
    {
        public static IServiceCollection AddWebPushSink(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IWebPushDataManager, WebPushDataManager>();
            serviceCollection.AddSingleton<IWebPushMessageQueue, WebPushMessageQueue>();

            serviceCollection.AddSingleton<NCE.INotificationSink, NCEWebPushSink>();

            return serviceCollection;
        }
    }
}
