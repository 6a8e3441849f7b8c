/*
 * Registers the email sink as a singleton and its data manager as transient; the sink keeps the
 * one data manager instance it was built with.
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
