/*
 * Registers the database size notifier. It binds the "dbSizeNotifierSettings" configuration
 * section onto a settings object, then adds that object and the notifier as singletons.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.DbSizeNotifier;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddDatabaseSizeNotifier(this IServiceCollection serviceCollection, IConfiguration config)
        {
            DBSizeNotifierConfiguration dbNotifyConfig = new();
            // Keys missing from the section keep the defaults set on the settings class.
            config.Bind("dbSizeNotifierSettings", dbNotifyConfig);
            serviceCollection.AddSingleton<DBSizeNotifierConfiguration>(dbNotifyConfig);
            serviceCollection.AddSingleton<IDbSizeNotifier, DatabaseSizeNotifier>();

            return serviceCollection;
        }
    }
}
