/*
 * Registers the STID client and its timer service as singletons, and at startup resolves the timer
 * service and launches its two timer loops in the background.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.STID.Server
{
    public static class DIExtensions
	{
		public static IServiceCollection AddStidServer(this IServiceCollection serviceCollection)
		{
            serviceCollection.AddSingleton<IStidServer, StidServer>();
            serviceCollection.AddSingleton<IStidTimerServer, StidTimerServer>();
            return serviceCollection;
		}

		public static IApplicationBuilder UseStidServer(this IApplicationBuilder appBuilder)
		{
			var stidTimerServer = appBuilder.ApplicationServices.GetRequiredService<IStidTimerServer>();

			if (stidTimerServer == null)
				throw new Exception("Engage Link is not registed in Dependency Injection");

			// Both timers run on the thread pool and their tasks are discarded, so startup returns
			// without waiting on them and any failure they raise is not observed here.
			_ = Task.Run(() => stidTimerServer.StartVisitorPassTimer());
			_ = Task.Run(() => stidTimerServer.StartActivateOrangeCredentialsTimer());
			return appBuilder;
		}
	}
}
