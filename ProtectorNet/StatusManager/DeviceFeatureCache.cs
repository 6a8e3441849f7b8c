/*
 * Holds each tenant's device feature flags in one shared dictionary, so lookups by tenant and
 * device need no database read. StartAsync fills it by calling LoadTenant for every enabled
 * tenant. The two update methods re-read one door, or one panel and its child doors, and overwrite
 * their entries. Each database read opens its own DI scope and tenant database, and entries are
 * only added or overwritten, never removed.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.StatusManager;

public class DeviceFeatureCache : IDeviceFeatureCache
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
    private readonly ILogger<DeviceFeatureCache> _logger;

    /// <summary>
    /// Key is device mac (to avoid collision with same status ids among panel and doors)
    /// </summary>
    private readonly ConcurrentDictionary<string, long> _featureFlags = new();

    public DeviceFeatureCache(IServiceScopeFactory serviceScopeFactory,
                              IMultiTenantConfigurationManager multiTenantConfigManager,
                              ILogger<DeviceFeatureCache> logger)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _multiTenantConfigManager = multiTenantConfigManager;
        _logger = logger;

    }

    public async Task StartAsync()
    {
        // Tenants load one at a time. LoadTenant catches its own errors, so a failing tenant is
        // logged and the remaining tenants still load.
        var tenants = _multiTenantConfigManager.GetEnabledTenants();
        foreach (var tenant in tenants)
        {
            await LoadTenant(tenant.Id);
        }
    }

    public bool TryGetFeatures<T>(IStatusEntity statusEntity, out T features) where T : struct
    {
        // Set first so the out value is a zero-valued T on every false return.
        features = new();
        // Key text must match what the load and update methods write, "{tenantId}::{id}", for
        // example the tenant guid followed by "::42".
        if (!_featureFlags.TryGetValue($"{statusEntity.TenantId}::{statusEntity.StatusId}", out var featuresLong))
            return false;

        // The stored number is turned into text and parsed back as T. Enum.TryParse accepts
        // numeric strings, so a stored 5 becomes the value 5, which is flags 1 and 4 combined in a
        // flags enum.
        if (!Enum.TryParse<T>(featuresLong.ToString(), out var parsedFeatures))
            return false;

        features = parsedFeatures;
        return true;
    }

    public bool TryGetFeatures(IStatusEntity statusEntity, out long features)
    {
        features = 0;
        if (!_featureFlags.TryGetValue($"{statusEntity.TenantId}::{statusEntity.StatusId}", out var featuresLong))
            return false;

        features = featuresLong;
        return true;
    }

    public async Task LoadTenant(Guid tenantId)
    {
        try
        {
            // A new scope supplies the locator and database context to this singleton, and both
            // are disposed when the method returns.
            using var scope = _serviceScopeFactory.CreateScope();
            var tenantDbLoc = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

            using var db = await tenantDbLoc.LocateDatabase(tenantId);

            var panels = await db.PanelFeaturesView.ToListAsync();
            foreach (var panel in panels)
            {
                // AddOrUpdate writes the same value whether or not the key exists, so a reload
                // simply overwrites the entry.
                _featureFlags.AddOrUpdate($"{tenantId}::{panel.PanelMacAddress}", (int)panel.FeatureFlags,
                    (_, _) => (int)panel.FeatureFlags);
            }

            var doors = await db.DoorFeatureView.ToListAsync();
            foreach (var door in doors)
            {
                _featureFlags.AddOrUpdate($"{tenantId}::{door.StatusId}", (int)door.FeatureFlags,
                    (_, _) => (int)door.FeatureFlags);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to load tenant device feature cache: " + ex.Message);
        }
    }

    public async Task UpdateDoorFeaturesAsync(Guid tenantId, int doorId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantDbLoc = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await tenantDbLoc.LocateDatabase(tenantId);

        var door = await db.DoorFeatureView
                           .FirstOrDefaultAsync(e => e.Id == doorId);

        // An unknown door id leaves any existing entry unchanged.
        if (door is null)
            return;

        _featureFlags.AddOrUpdate($"{tenantId}::{door.StatusId}", (int)door.FeatureFlags,
            (_, _) => (int)door.FeatureFlags);
    }

    public async Task UpdatePanelFeaturesAsync(Guid tenantId, int panelId)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantDbLoc = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

        using var db = await tenantDbLoc.LocateDatabase(tenantId);

        var panel = await db.PanelFeaturesView
                            .FirstOrDefaultAsync(e => e.Id == panelId);

        if (panel is not null)
        {
            _featureFlags.AddOrUpdate($"{tenantId}::{panel.PanelMacAddress}", (int)panel.FeatureFlags,
                (_, _) => (int)panel.FeatureFlags);
        }

        // Child doors are refreshed even when the panel row is not found. Unlike LoadTenant, this
        // method lets exceptions reach the caller.
        var doors = await db.DoorFeatureView
                            .Where(e => e.ParentPanelId == panelId)
                            .ToListAsync();

        foreach (var door in doors)
        {
            _featureFlags.AddOrUpdate($"{tenantId}::{door.StatusId}", (int)door.FeatureFlags,
                (_, _) => (int)door.FeatureFlags);
        }
    }
}
