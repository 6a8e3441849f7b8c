/*
 * Registers the auth services and then, at startup, loads permissions and the auth config of every
 * enabled tenant.
 */
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Privileges;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        /// <summary>
        /// All but the FIDO provider are singletons, so the cache in AuthConfigManager lives for
        /// the whole application.
        /// </summary>
        public static IServiceCollection AddHCAuth(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IPermissionManager, PermissionManager>();
            serviceCollection.AddSingleton<IPermissionMigrator, PermissionMigrator>();
            serviceCollection.AddSingleton<IPrivilegeCache, LocalPrivilegeCache>();
            serviceCollection.AddSingleton<IAuthConfigManager, AuthConfigManager>();
            serviceCollection.AddTransient<ITenantFidoProvider, TenantFidoProvider>();

            return serviceCollection;
        }

        /// <summary>
        /// Needs AddHCAuth and an IMultiTenantConfigurationManager registration first, since every
        /// service here is resolved with GetRequiredService.
        /// </summary>
        public static IApplicationBuilder UseHCAuth(this IApplicationBuilder builder)
        {
            IPermissionManager permissionManager = builder.ApplicationServices.GetRequiredService<IPermissionManager>();
            IMultiTenantConfigurationManager multiTenantConfigurationManager = builder.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();

            permissionManager.LoadPermissions();

            IAuthConfigManager authConfigManager = builder.ApplicationServices.GetRequiredService<IAuthConfigManager>();
            var tenants = multiTenantConfigurationManager.GetEnabledTenants();
            // Tenants load one at a time and startup blocks on each. A failure surfaces from Wait
            // as an AggregateException and stops the remaining loads.
            foreach (var tenant in tenants)
                authConfigManager.LoadTenant(tenant.Id).Wait();

            return builder;
        }
    }
}
