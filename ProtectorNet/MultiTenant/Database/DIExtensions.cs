/*
 * Registers the tenant database locator in the service container as transient, so each resolution
 * gets a fresh locator.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.MultiTenant.Database;

public static class DIExtensions
{
    public static IServiceCollection AddMultiTenantDatabase(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<ITenantDatabaseLocator, TenantDatabaseLocator>();
        return serviceCollection;
    }
    
}
