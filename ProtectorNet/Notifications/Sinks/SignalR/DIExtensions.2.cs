/*
 * Registers the SignalR sink as a singleton INotificationSink, so one instance and its flags serve
 * the whole application.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Sinks.SignalR;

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
