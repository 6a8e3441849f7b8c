/*
 * Starts one broker event source per enabled tenant configuration and wires each source to the
 * event router. RegisterServices hands registration to the collection extension.
 * StartServicesAsync resolves the logger, router, configuration provider and source factory from
 * one scope. It then walks the enabled configurations in the order the provider returns them,
 * builds a source for each, and starts it with a callback that forwards every raw message to the
 * single shared router.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Threading;
using System.Threading.Tasks;
using ILogger = Microsoft.Extensions.Logging.ILogger;


namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    public sealed class DormaIntegrationModule : ILocksetIntegrationModule
    {
        public void RegisterServices(IServiceCollection services)
            => services.AddDormaIntegration();

        public async Task StartServicesAsync(IServiceProvider services, CancellationToken ct)
        {
            using var scope = services.CreateScope();
            var sp = scope.ServiceProvider;

            var logger = sp.GetRequiredService<ILogger<DormaIntegrationModule>>();
            var router = sp.GetRequiredService<IIntegrationEventRouter>();
            var configProvider = sp.GetRequiredService<DormaConfigProvider>();
            var factory = sp.GetRequiredService<IDormaEventSourceFactory>();

            // An empty result means the loop does not run, so no source is started.
            var configs = await configProvider.GetEnabledTenantSessionsAsync(ct);

            foreach (var cfg in configs)
            {
                logger.LogInformation(
                    "Starting Dorma MQTT. Tenant={TenantId} Config={ConfigId}",
                    cfg.TenantId,
                    cfg.ConfigId);

                var src = factory.Create(cfg);

                // Each StartAsync is awaited before the next tenant's source is created, so an
                // exception here propagates out of the loop and later tenants are not started.
                await src.StartAsync(
                    async (raw, innerCt) =>
                    {
                        // The callback uses the token the source supplies, not the startup token.
                        await router.RouteAsync(raw, innerCt).ConfigureAwait(false);
                    },
                    ct).ConfigureAwait(false);
            }
        }
    }
}
