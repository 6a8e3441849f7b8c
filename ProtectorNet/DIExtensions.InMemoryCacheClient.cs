/*
 * Registers the in-memory cache manager and the tenant cache client as singletons; the tenant
 * client creates its own manager, so its entries stay separate from the registered ICacheManager.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CacheTools;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        /// <summary>
        /// Registers all InMemeory Cache implementations
        /// </summary>
        public static IServiceCollection AddInMemoryCacheClient(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ICacheManager, InMemoryCacheManager>();
            serviceCollection.AddSingleton<ITenantCacheClient, TenantCacheClient>();

            return serviceCollection;
        }
    }
}
