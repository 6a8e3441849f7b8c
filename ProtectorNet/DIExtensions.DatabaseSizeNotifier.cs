/*
 * Registers the size notifier as a singleton together with its settings, which are bound once from
 * the dbSizeNotifierSettings configuration section; keys absent from that section keep the class
 * defaults.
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
            var cfg = new DBSizeNotifierConfiguration();
            config.Bind("dbSizeNotifierSettings", cfg);
            serviceCollection.AddSingleton(cfg);
            serviceCollection.AddSingleton<IDbSizeNotifier, DatabaseSizeNotifier>();
            return serviceCollection;
        }
    }
}
