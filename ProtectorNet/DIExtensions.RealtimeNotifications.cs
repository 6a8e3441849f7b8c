/*
 * Wires realtime notifications in two steps: the service-collection extension registers SignalR
 * with a Newtonsoft protocol, a transient reporter and a singleton purger, and the builder
 * extension later resolves that purger and starts it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ProtectorNet.Controllers;
using ProtectorNet.Notifications.Helpers;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddRealtimeNotifications(this IServiceCollection serviceCollection)
        {
            // DefaultContractResolver keeps payload property names as declared instead of the
            // protocol's camel-casing.
            serviceCollection.AddSignalRCore().AddNewtonsoftJsonProtocol(opts => opts.PayloadSerializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver());
            serviceCollection.AddTransient<IRealtimeNotificationReporter, LocalRealtimeNotificationReporter>();
            serviceCollection.AddSingleton<NotificationPurger>();

            return serviceCollection;
        }

        public static IApplicationBuilder UseRealtimeNotifications(this IApplicationBuilder appBuilder)
        {
            var notificationPurger = appBuilder.ApplicationServices.GetRequiredService<NotificationPurger>();
            // Blocks startup until the purger has started; a failure is rethrown wrapped in an
            // AggregateException.
            notificationPurger.StartAsync().Wait();

            return appBuilder;
        }
    }
}
