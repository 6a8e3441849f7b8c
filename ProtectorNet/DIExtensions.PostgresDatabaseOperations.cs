using ProtectorNet.Database.SQL.Postgres;
using System;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Database.SQL;

namespace ProtectorNet
{
	public static partial class DIExtensions
	{
		/// <summary>
		/// Registers migration services as transient, so each resolve gets new instances.
		/// </summary>
		public static IServiceCollection AddPostgresDatabaseOperations(this IServiceCollection serviceCollection)
		{
			// The model writes local DateTimes into "timestamp with time zone" columns, as Npgsql did
			// before version 6; this must be set before Npgsql is first used.
			AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
			serviceCollection.AddTransient<IDatabaseOperations, PostgresDatabaseOperations>();
			serviceCollection.AddTransient<IDatabaseMigrator, DatabaseMigrator>();
			serviceCollection.AddTransient<IDatabaseMigratorOperations, PostgresDatabaseMigratorOperations>();
			return serviceCollection;
		}
	}
}
