/*
 * Reads each tenant's biometric integrator records from that tenant's own database. The records
 * are used either to open sessions for them at startup or to hand the full set to callers, keyed
 * by tenant id. Both paths locate the tenant database, load the integrators that pass
 * FilterSoftDeleted, and dispose the context before moving to the next tenant.
 */
using ProtectorNet.Biometrics.Suprema.Models;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.CommonActors;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Biometrics.Suprema.Server
{
    public class SupremaConfigProvider : IIntegrationConfigProvider
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<SupremaConfigProvider> _logger;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ISessionRefresher<SupremaSessionInfo> _sessionRefresher;

        public SupremaConfigProvider(
            ILogger<SupremaConfigProvider> log, ITenantDatabaseLocator dbLocator, IMultiTenantConfigurationManager multiTenantConfigurationManager, ISessionRefresher<SupremaSessionInfo> sessionRefresher)
        {
            _logger = log;
            _dbLocator = dbLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _sessionRefresher = sessionRefresher;
        }

        /// <summary>
        /// This covers all tenants, not only enabled ones, and refreshes one integrator at a time.
        /// There is no try here, so a failure in any tenant's lookup or refresh ends the loop and
        /// reaches the caller.
        /// </summary>
        public async Task Start()
        {

            var allAvailableTenants = _multiTenantConfigurationManager.GetAllTenants();
            foreach (var tenant in allAvailableTenants)
            {
                using var db = await _dbLocator.LocateDatabase(tenant.Id);
                var integrators = await db.BiometricIntegrators.FilterSoftDeleted()
                    .ToListAsync();


                foreach (var integrator in integrators)
                {
                    await _sessionRefresher.RefreshSessionAsync(tenant.Id, integrator);
                }
            }
        }

        /// <summary>
        /// Only enabled tenants are read. A tenant whose lookup fails is logged and left out, so it
        /// has no key in the result, while a tenant with no integrators maps to an empty list.
        /// </summary>
        public async Task<Dictionary<Guid, List<IBiometricIntegrator>>> GetAllTenantConfigs()
        {
            var allIntegrators = new Dictionary<Guid, List<IBiometricIntegrator>>();

            var tenantIds = _multiTenantConfigurationManager.GetEnabledTenants();

            foreach (var tenant in tenantIds)
            {
                try
                {
                    using var db = await _dbLocator.LocateDatabase(tenant.Id);
                    var integrators = await db.BiometricIntegrators.FilterSoftDeleted()
                        .ToListAsync();

                    allIntegrators[tenant.Id] = integrators.Cast<IBiometricIntegrator>().ToList();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Suprema config getting hata: {TenantId}", tenant.Id);
                }
            }

            return allIntegrators;
        }
    }
}
