/*
 * Answers whether a gateway external id belongs to an integration config in a tenant, using a
 * cached set of that config's gateway ids per tenant. On a cache miss it opens a scope and locates
 * the tenant database. It then loads every non-null ExternalDeviceId for the config into a
 * case-insensitive set and caches it for ten minutes. Invalidate drops the entry so the next call
 * reloads.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CacheTools;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Lockset.IntegrationWorker.Hosting;

/// <summary>
/// TTL=10m cache — warm-up عند أول طلب لكل (tenant, config).
/// </summary>
public sealed class LocksetGatewayOwnership(ITenantCacheClient cache, IServiceScopeFactory scopeFactory)
    : ILocksetGatewayOwnership
{
    private static readonly TimeSpan CacheTtl = TimeSpan.FromMinutes(10);

    public async Task<bool> IsGatewayOwnedAsync(
        Guid tenantId, int configId, string gatewayExternalId, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(gatewayExternalId))
            return true; // implicit gateway — no enforcement

        // Example: config 7 maps to Comm::LocksetGatewayOwnership::7, stored under tenantId in the
        // cache.
        var key = CacheKey(configId);
        var owned = cache.Get<HashSet<string>>(tenantId, key);
        if (owned is null)
        {
            // Warm-up — scope dispose فوراً بعد الـ load.
            using var scope = scopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            await using var db = await dbLocator.LocateDatabase(tenantId);

            var ids = await db.LocksetIntegrationGateways
                .Where(g => g.IntegrationConfigId == configId && g.ExternalDeviceId != null)
                .Select(g => g.ExternalDeviceId!)
                .ToListAsync(ct).ConfigureAwait(false);

            // An empty result is still cached, so ids added later read as not owned until the TTL
            // passes or Invalidate runs.
            owned = new HashSet<string>(ids, StringComparer.OrdinalIgnoreCase);
            cache.Set(tenantId, key, owned, CacheTtl);
        }

        return owned.Contains(gatewayExternalId);
    }

    public void Invalidate(Guid tenantId, int configId)
        => cache.Remove(tenantId, CacheKey(configId));

    private static string CacheKey(int configId) => $"Comm::LocksetGatewayOwnership::{configId}";
}
