/*
 * Registers the SQL Server implementations of database operations, the migrator and the migrator
 * operations as transient services, so each resolve creates a new instance.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Database.SQL;
using ProtectorNet.Database.SQL.MSSQL;

namespace ProtectorNet
{
	public static partial class DIExtensions
	{
        public static IServiceCollection AddMSSQLDatabaseOperations(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<IDatabaseOperations, MSSQLDatabaseOperations>();
            serviceCollection.AddTransient<IDatabaseMigrator, DatabaseMigrator>();
            serviceCollection.AddTransient<IDatabaseMigratorOperations, MSSQLDatabaseMigratorOperations>();
            // Returns the same collection so further registrations can be chained.
            return serviceCollection;
        }
    }
}
