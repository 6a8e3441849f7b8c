/*
 * The web server's startup helper that loads door-controller session connections with their
 * callback registrations. In single-tenant mode, connections are loaded under Guid.Empty as the
 * tenant id.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Assa.SessionStore;
using ProtectorNet.CommonActors;

namespace ProtectorNet.App.Deployed
{
    public partial class Startup
    {
        /// <summary>
        /// For each tenant, adds its session connections to the shared session store and then
        /// registers that tenant for callbacks. This runs once under Guid.Empty in single-tenant
        /// mode, or once for each enabled tenant otherwise.
        /// </summary>
        private static async Task LoadDSRConnections(IApplicationBuilder app)
        {
            var multiTenantConfigurationManager = app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
            var dsrSessionLoader = app.ApplicationServices.GetRequiredService<DSRSessionLoader>();
            var dsrSession = app.ApplicationServices.GetRequiredService<IDSRSessionStore>();

            if (!multiTenantConfigurationManager.MultiTenantMode)
            {
                await dsrSessionLoader.AddDSRConnections(Guid.Empty, dsrSession);
                await dsrSessionLoader.RegisterDSRForCallback(Guid.Empty, dsrSession);
            }
            else
            {
                var tenants = multiTenantConfigurationManager.GetEnabledTenants();
                foreach (var tenant in tenants)
                {
                    await dsrSessionLoader.AddDSRConnections(tenant.Id, dsrSession);
                    await dsrSessionLoader.RegisterDSRForCallback(tenant.Id, dsrSession);
                }
            }
        }
    }
}
