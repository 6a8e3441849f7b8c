/*
 * Builds a flat list of DormaTenantSession entries from every enabled tenant's enabled "Dorma"
 * integration configs. Each entry holds the tenant id, the config id and the parsed settings. A
 * bad config row is logged and skipped. A failure while opening or querying a tenant's database
 * skips only that tenant. The list is empty when nothing qualifies.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using System.Text.Json;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex
{
    public sealed class DormaConfigProvider
    {
        /// <summary>
        /// Web defaults read property names case-insensitively, so JSON keys need not match the
        /// casing of the C# properties.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = new(JsonSerializerDefaults.Web);

        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IMultiTenantConfigurationManager _tenantMgr;
        private readonly ILogger<DormaConfigProvider> _logger;

        public DormaConfigProvider(
            ITenantDatabaseLocator dbLocator,
            IMultiTenantConfigurationManager tenantMgr,
            ILogger<DormaConfigProvider> logger)
        {
            _dbLocator = dbLocator;
            _tenantMgr = tenantMgr;
            _logger = logger;
        }

        public async Task<List<DormaTenantSession>> GetEnabledTenantSessionsAsync(CancellationToken ct)
        {
            var result = new List<DormaTenantSession>();

            var tenants = _tenantMgr.GetEnabledTenants();

            foreach (var tenant in tenants)
            {
                try
                {
                    // The tenant's context is disposed at the end of each iteration of the tenant
                    // loop.
                    using var db = await _dbLocator.LocateDatabase(tenant.Id);

                    // Rows are only read, so change tracking is turned off.
                    var configs = await db.LocksetIntegrationConfigs
                        .AsNoTracking()
                        .Where(c => c.IsEnabled && c.IntegrationKey == "Dorma")
                        .ToListAsync(ct);

                    foreach (var c in configs)
                    {
                        if (string.IsNullOrWhiteSpace(c.ConfigJson))
                        {
                            _logger.LogInformation(
                                "ConfigJson is empty, skipping. TenantId={TenantId} ConfigId={ConfigId}",
                                tenant.Id, c.Id);
                            continue;
                        }

                        DormaIntegrationConfig cfg;
                        try
                        {
                            // A JSON literal null deserializes to null. The throw sends it down
                            // the same log-and-skip path as malformed JSON.
                            cfg = JsonSerializer.Deserialize<DormaIntegrationConfig>(c.ConfigJson, JsonOpts)
                                  ?? throw new InvalidOperationException("null");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex,
                                "Dorma config parse error. TenantId={TenantId} ConfigId={ConfigId}",
                                tenant.Id, c.Id);
                            continue;
                        }

                        result.Add(new DormaTenantSession
                        {
                            TenantId = tenant.Id,
                            ConfigId = c.Id,
                            Config = cfg
                        });
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
                {
                    // Catches any exception for this tenant, except cancellation from ct, then
                    // moves on to the next tenant.
                    _logger.LogError(ex, "Dorma config not found. TenantId={TenantId}", tenant.Id);
                }
            }

            return result;
        }
    }
}
