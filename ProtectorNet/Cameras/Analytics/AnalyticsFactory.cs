/*
 * Hands out one analytics engine per tenant and engine id, and caches it for later snapshots. On a
 * cache miss it opens the tenant database, reads that engine's row and creates the matching
 * implementation. It starts the engine with that row and then stores it.
 */
#region

using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Cameras.Analytics;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;

#endregion

namespace ProtectorNet.Cameras.Analytics;

public class AnalyticsFactory
{
    private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
    private readonly IServiceProvider _serviceProvider;

    // Dictionaries to store the engines
    private readonly ConcurrentDictionary<string, IAnalyticsEngine> _engines = new();

    public AnalyticsFactory(ITenantDatabaseLocator tenantDatabaseLocator, IServiceProvider serviceProvider)
    {
        _tenantDatabaseLocator = tenantDatabaseLocator;
        _serviceProvider = serviceProvider;
    }

    public async Task<IAnalyticsEngine> GetEngine(Guid tenantId, int analyticsEngineId)
    {
        // check if the engine is already in the dictionary
        if (_engines.TryGetValue($"{tenantId}::{analyticsEngineId}", out var engine))
        {
            return engine;
        }

        // Load the engine from the database
        using var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);

        // Soft-deleted engines are filtered out, so they are treated the same as missing ones.
        var cfg = await db.AnalyticsEngines.FilterSoftDeleted().Where(e => e.Id == analyticsEngineId).FirstOrDefaultAsync();
        if (cfg == null)
        {
            throw new ArgumentNullException(nameof(analyticsEngineId), $"Analytics Engine {analyticsEngineId}");
        }

        engine = InitAnalyticsEngine(cfg.Type);
        engine.Start(cfg);
        // If a concurrent call stored this key first, TryAdd keeps that entry, and this call still
        // returns its own instance.
        _engines.TryAdd($"{tenantId}::{analyticsEngineId}", engine);
        return engine;
    }

    public IAnalyticsEngine InitAnalyticsEngine(AnalyticsEngineType type)
    {
        return type switch
        {
            AnalyticsEngineType.Deepstack => _serviceProvider.GetRequiredService<DeepstackAnalytics>(),
            _ => throw new NotImplementedException($"Analytics Engine {type} not implemented")
        };
    }
}
