/*
 * Registers the database sink as a singleton INotificationSink, so one buffer, consumer and motion
 * map serve the whole application.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;

namespace ProtectorNet.Notifications.Sinks.Database
{
	public static class DIExtensions
	{
		public static IServiceCollection AddDatabaseSink(this IServiceCollection serviceCollection)
		{
			serviceCollection.AddSingleton<INotificationSink, NCEDatabaseSink>();
			return serviceCollection;
		}
	}
}
