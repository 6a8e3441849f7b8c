/*
 * Registers the Active Directory services, then resolves the manager from the built application's
 * services and starts it on a background task so that startup is not blocked.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.AD;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.ACE
{
	public static partial class DIExtensions
	{
		public static IServiceCollection AddActiveDirectoryIntegration(this IServiceCollection serviceCollection)
		{
			serviceCollection.AddSingleton<IADManager, ADManager>();
			// Transient, so each resolution gets a new data manager, unlike the two singletons.
			serviceCollection.AddTransient<IADDataManager, ADDataManager>();
			serviceCollection.AddSingleton<IADPersistenceManager, ADPersistenceManager>();

			return serviceCollection;
		}

		public static IApplicationBuilder UseActiveDirectoryIntegration(this IApplicationBuilder appBuilder)
		{
			var adManager = appBuilder.ApplicationServices.GetRequiredService<IADManager>();

			if (adManager == null)
				throw new Exception("Announcer not registered.  Please call AddActiveDirectoryIntegration before calling UseActiveDirectoryIntegration");

			// Not awaited, so startup continues while Start runs on the thread pool.
			Task.Run(() => adManager.Start(Guid.Empty));

			return appBuilder;
		}
	}
}
