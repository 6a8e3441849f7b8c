using ProtectorNet.Database.SQL.Postgres;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Database.SQL;

namespace ProtectorNet
{
	public static class DIExtensions
	{
		/// <summary>
		/// Registers migration services as transient, so each resolve gets new instances.
		/// </summary>
		public static IServiceCollection AddPostgresDatabaseOperations(this IServiceCollection serviceCollection)
		{
			serviceCollection.AddTransient<IDatabaseOperations, PostgresDatabaseOperations>();
			serviceCollection.AddTransient<IDatabaseMigrator, DatabaseMigrator>();
			serviceCollection.AddTransient<IDatabaseMigratorOperations, PostgresDatabaseMigratorOperations>();
			return serviceCollection;
		}
	}
}
