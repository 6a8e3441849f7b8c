/*
 * Registers the e-mail sink as a singleton INotificationSink, so one queue and consumer loop exist
 * per container, and its data manager as transient.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;

namespace ProtectorNet.Notifications.Sinks.Email
{
    public static class DIExtensions
    {
        public static IServiceCollection AddEmailSink(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<INotificationDataManager, NotificationDataManager>();
            serviceCollection.AddSingleton<INotificationSink, NCEEmailSink>();

            return serviceCollection;
        }
    }
}
