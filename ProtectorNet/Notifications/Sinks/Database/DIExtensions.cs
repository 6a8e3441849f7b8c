/*
 * Registers the database sink as a singleton notification sink, so one instance and one buffer
 * serve the whole application.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;

namespace ProtectorNet.Notifications.Sinks.Database;

public static class DIExtensions
{
    public static IServiceCollection AddDatabaseSink(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<INotificationSink, NCEDatabaseSink>();
        return serviceCollection;
    }
}
