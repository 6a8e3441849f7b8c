/*
 * Reloads gateway mesh topology and marks gateways and locks offline at startup. ReloadTenantAsync
 * and ReloadGatewayAsync find gateway rows and build a door lookup keyed by config id and
 * normalized external id. ReloadGatewayCoreAsync then asks the integration plugin's gateway port
 * for the topology and maps each node's vendor signal. It writes that signal onto the door's Badge
 * entity under the gateway's panel tracker and returns a snapshot of every node.
 * MarkAllOfflineAsync fills _tenantsWithIntegration, which the startup seeding pass reads, and
 * stores offline snapshots for each gateway and lock. Every identifier goes through Norm, so
 * matching ignores case and surrounding whitespace.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Utilities;

namespace ProtectorNet.Lockset.IntegrationWorker.Status;

/// <summary>
/// Gateway topology reloads and startup offline marking for <see cref="StatusPollingService"/>.
/// </summary>
public sealed partial class StatusPollingService
{
    /// <summary>Reload topology from an already-loaded gateway.</summary>
    public async Task<GatewayTopologySnapshot?> ReloadGatewayAsync(
        Guid tenantId,
        MainDatabaseContext db,
        LocksetIntegrationConfig config,
        string gatewayExternalId,
        IReadOnlyList<LocksetIntegrationDoor>? doors = null,
        CancellationToken ct = default)
    {
        // Both sides of the comparison go through Norm, so " ab12" and "AB12" identify the same
        // gateway.
        var normGatewayId = Norm(gatewayExternalId);
        // Every gateway of this config with a non-null device id is loaded, and the normalized
        // match is done in memory on the loaded list.
        var candidates = await db.LocksetIntegrationGateways.FilterSoftDeleted()
            .Where(g => g.IntegrationConfigId == config.Id && g.ExternalDeviceId != null)
            .ToListAsync(ct);
        // If several rows normalize to the same id, the first in the loaded list wins.
        var gw = candidates.FirstOrDefault(g => Norm(g.ExternalDeviceId) == normGatewayId);
        // An unknown gateway returns null before any doors are loaded or any panel tracker is
        // created.
        if (gw is null)
            return null;

        // A caller may pass an already-loaded door list to avoid a second query; otherwise all
        // doors of every enabled config in this database are loaded, and the lookup key still
        // restricts matches to this config.
        doors ??= await LoadDoorsAsync(db, ct);
        var doorLookup = BuildDoorLookup(doors);
        return await ReloadGatewayCoreAsync(tenantId, gw, config, doorLookup, ct);
    }

    /// <summary>
    /// Reloads every gateway that has a device id and an enabled config in this tenant database. It
    /// returns snapshots only for gateways whose topology loaded, never throws, and after an error
    /// returns whatever it had collected.
    /// </summary>
    public async Task<IReadOnlyList<GatewayTopologySnapshot>> ReloadTenantAsync(
        Guid tenantId,
        MainDatabaseContext db,
        IReadOnlyList<LocksetIntegrationDoor>? doors = null,
        CancellationToken ct = default)
    {
        var snapshots = new List<GatewayTopologySnapshot>();
        try
        {
            var gateways = await db.LocksetIntegrationGateways.FilterSoftDeleted()
                .Include(g => g.IntegrationConfig)
                .Where(g => g.ExternalDeviceId != null && g.IntegrationConfig.IsEnabled)
                .ToListAsync(ct);
            // Returning here avoids loading doors when there is nothing to reload.
            if (gateways.Count == 0)
                return snapshots;

            doors ??= await LoadDoorsAsync(db, ct);
            var doorLookup = BuildDoorLookup(doors);
            var seeded = 0;
            foreach (var gw in gateways)
            {
                // Cancellation stops the loop between gateways and returns the snapshots gathered
                // so far instead of throwing.
                if (ct.IsCancellationRequested)
                    break;
                // Read before the try so the catch can log it.
                var configId = gw.IntegrationConfig.Id;
                try
                {
                    var snapshot = await ReloadGatewayCoreAsync(tenantId, gw, gw.IntegrationConfig, doorLookup, ct);
                    // Null means the plugin has no gateway support, the config JSON was blank, or
                    // the port returned no topology; such gateways are left out of the result.
                    if (snapshot is null)
                        continue;

                    snapshots.Add(snapshot);
                    seeded += snapshot.Nodes.Count(n => n.DoorId.HasValue && n.Signal.HasValue);
                }
                catch (Exception ex)
                {
                    // Catching per gateway keeps one failing vendor call from stopping the rest;
                    // the failure is logged at Information level.
                    _logger.LogInformation(ex, "Gateway topology reload failed. GatewayId={Id} ConfigId={ConfigId}", gw.Id, configId);
                }
            }
        }
        catch (Exception ex)
        {
            // This catch covers failures of the gateway query or the door load, which happen
            // before the loop.
            _logger.LogInformation(ex, "ReloadTenantTopology error. TenantId={Id}", tenantId);
        }
        return snapshots;
    }

    /// <summary>
    /// Builds the tracker entities and the snapshot for one gateway. The door lookup must be keyed
    /// by (config id, Norm(external id)), as BuildDoorLookup produces.
    /// </summary>
    private async Task<GatewayTopologySnapshot?> ReloadGatewayCoreAsync(
        Guid tenantId,
        LocksetIntegrationGateway gw,
        LocksetIntegrationConfig config,
        IReadOnlyDictionary<(int ConfigId, string ExternalDeviceId), LocksetIntegrationDoor> doorsByExternalId,
        CancellationToken ct)
    {
        var topology = await LoadGatewayTopologyAsync(
            tenantId,
            config,
            Norm(gw.ExternalDeviceId),
            ct);
        if (topology is null)
            return null;

        // The panel tracker is ensured even when no node matches a door, so the gateway has an
        // entity; a null MAC becomes "".
        var panel = EnsureGatewayTracker(
            tenantId,
            gw.Id,
            gw.PanelMacAddress ?? "",
            gw.PartitionId,
            gw.SiteId);

        var nodes = new List<GatewayTopologyNode>(topology.Count);

        foreach (var item in topology)
        {
            var signal = MapSignalStrength(item.SignalStrength);
            LocksetIntegrationDoor? door = null;
            // The node's ExternalId is stringified and normalized to match the lookup key, and
            // config.Id in the key keeps doors of another integration with the same external id
            // from matching; on a miss door stays null.
            doorsByExternalId.TryGetValue((config.Id, Norm(item.ExternalId.ToString())), out door);

            // The badge is touched only when a door matched and the signal mapped; vendor values
            // outside 1–5 leave any earlier Signal state as it was.
            if (door is not null && signal.HasValue)
            {
                // The `as` cast gives null if the child under this door id is not a
                // DoorStatusEntity, and then the update is skipped.
                var badge = panel.GetOrAddChild(
                    _statusTracker,
                    StatusEntityCategory.Door,
                    door.Id,
                    DoorEntityType.LocksetIntegration.ToString()) as DoorStatusEntity;
                badge?.UpdateState("Signal", signal.Value);
            }

            // Every node goes into the snapshot, matched or not, carrying both the raw vendor
            // signal and the mapped value; door id and name are null when unmatched.
            nodes.Add(new GatewayTopologyNode(
                item.ExternalId,
                item.ParentExternalId,
                item.DeviceType,
                item.Node,
                item.ParentNode,
                item.Decibels,
                item.SignalStrength,
                signal,
                door?.Id,
                door?.Name));
        }

        // The snapshot carries the normalized gateway id alongside the gateway's database id.
        return new GatewayTopologySnapshot(
            tenantId,
            config.IntegrationKey,
            config.Id,
            Norm(gw.ExternalDeviceId),
            gw.Id,
            nodes);
    }

    /// <summary>
    /// Soft-deleted doors and doors of disabled configs are excluded; doors of all enabled configs
    /// are returned together.
    /// </summary>
    private static async Task<List<LocksetIntegrationDoor>> LoadDoorsAsync(MainDatabaseContext db, CancellationToken ct)
    {
        return await db.LocksetIntegrationDoors.FilterSoftDeleted()
            .Where(d => d.IntegrationConfig.IsEnabled)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Doors with a blank id are dropped, and grouping before ToDictionary means duplicates cannot
    /// throw. For example, " ab1" and "AB1" under config 3 both key as (3, "AB1"), and only the
    /// first in list order is kept.
    /// </summary>
    private static Dictionary<(int ConfigId, string ExternalDeviceId), LocksetIntegrationDoor> BuildDoorLookup(
        IReadOnlyList<LocksetIntegrationDoor> doors) =>
        doors.Where(d => !string.IsNullOrWhiteSpace(d.ExternalDeviceId))
            .GroupBy(d => (d.IntegrationConfigId, ExternalDeviceId: Norm(d.ExternalDeviceId!)))
            .ToDictionary(g => g.Key, g => g.First());

    /// <summary>
    /// Returns null without calling the vendor when the plugin lacks a gateway port factory or
    /// gateway capability, or when the config JSON is blank.
    /// </summary>
    private async Task<List<GatewayTopologyDto>?> LoadGatewayTopologyAsync(
        Guid tenantId,
        LocksetIntegrationConfig config,
        string gatewayExternalId,
        CancellationToken ct)
    {
        var key = IntegrationKey.From(config.IntegrationKey);
        var plugin = _integrationResolver.Resolve(key);
        var descriptor = plugin.Descriptor;
        if (descriptor.GatewayPortFactory is null || !descriptor.Capabilities.SupportsGateways)
            return null;

        // Stored JSON is decrypted only when it is marked encrypted; plain JSON is used as stored.
        var configJson = _crypto.IsEncrypted(config.ConfigJson)
            ? _crypto.Decrypt(config.ConfigJson)
            : config.ConfigJson;
        if (string.IsNullOrWhiteSpace(configJson))
            return null;

        // The scope is disposed when the method ends, after the topology call has been awaited, so
        // services resolved from it stay alive for the whole vendor call.
        using var scope = _scopeFactory.CreateScope();
        // The context is filled from the config before RequireGateway is called and before the
        // port is built from it.
        var ctx = _contextFactory.CreateForGateway(scope.ServiceProvider, key, gatewayExternalId);
        ctx.TenantId = tenantId;
        ctx.CustomerId = config.CustomerId;
        ctx.PartitionId = config.PartitionId;
        ctx.SiteId = config.SiteId;
        ctx.ExternalSiteId = config.ExternalSiteId;
        ctx.ConfigJson = configJson;
        ctx.IntegrationConfigId = config.Id;
        ctx.RequireGateway();

        var port = ctx.Descriptor.GatewayPortFactory!(ctx.ServiceProvider);
        // The gateway id handed to the port is the context's GatewayExternalId converted to a
        // string.
        return await port.GatewayTopology(ctx.GatewayExternalId!.Value.ToString(), ctx.IntegrationConfigId, ctx.ConfigJson, ct);
    }

    /// <summary>
    /// Vendor status is event-driven. On startup mark every gateway + lockset offline
    /// (unknown until the vendor actually reports) and leave it to events to flip
    /// them online. Also records which tenants have an enabled lockset integration.
    /// </summary>
    private async Task MarkAllOfflineAsync(CancellationToken ct)
    {
        try
        {
            foreach (var tenant in _tenantMgr.GetEnabledTenants())
            {
                try
                {
                    using var db = await _dbLocator.LocateDatabase(tenant.Id);

                    // The flag is stored before any skip, and SeedAndRequestLockStatusAsync skips
                    // only tenants stored as false. A tenant whose query failed stays unrecorded
                    // and is still seeded.
                    var anyEnabled = await db.LocksetIntegrationConfigs
                        .AnyAsync(c => c.IsEnabled, ct);
                    _tenantsWithIntegration[tenant.Id] = anyEnabled;
                    if (!anyEnabled)
                    {
                        _logger.LogDebug("MarkAllOffline: no enabled lockset integration, skipping. TenantId={Id}", tenant.Id);
                        continue;
                    }

                    // Same gateway filter as ReloadTenantAsync, so startup marking and topology
                    // reloads cover the same gateways.
                    var gateways = await db.LocksetIntegrationGateways.FilterSoftDeleted()
                        .Include(g => g.IntegrationConfig)
                        .Where(g => g.ExternalDeviceId != null && g.IntegrationConfig.IsEnabled)
                        .ToListAsync(ct);

                    foreach (var gw in gateways)
                    {
                        var integrationKey = IntegrationKey.From(gw.IntegrationConfig.IntegrationKey);
                        var gwId = Norm(gw.ExternalDeviceId!);
                        var mac = gw.PanelMacAddress ?? "";

                        // Each gateway is stored as not online with the current time and a startup
                        // reason, keyed by its normalized device id.
                        _store.UpsertGateway(new GatewayStatusSnapshot(
                            tenant.Id, integrationKey, gwId, mac,
                            DateTimeOffset.UtcNow, false, "Startup — no status received yet"));

                        // The panel tracker is created here so it exists before any status event
                        // or topology reload reaches it.
                        EnsureGatewayTracker(tenant.Id, gw.Id, mac, gw.PartitionId, gw.SiteId);
                    }

                    // Only active Lockset rows that are not deleted and have both their own id and
                    // a parent gateway id are marked; the string comparisons are exact.
                    var locksets = await db.LocksetIntegrationDevices
                        .Include(d => d.IntegrationConfig)
                        .Where(d =>
                            d.DeletedOn == null &&
                            d.Status == "Active" &&
                            d.EntityType == "Lockset" &&
                            d.ExternalEntityId != null &&
                            d.ParentExternalEntityId != null &&
                            d.IntegrationConfig.IsEnabled)
                        .ToListAsync(ct);

                    foreach (var ls in locksets)
                    {
                        var integrationKey = IntegrationKey.From(ls.IntegrationConfig.IntegrationKey);
                        // The lock is keyed under its normalized parent gateway id, the same form
                        // used for the gateway snapshots above.
                        var gwId = Norm(ls.ParentExternalEntityId!);
                        var lockId = Norm(ls.ExternalEntityId!);

                        _store.UpsertLock(new LockStatusSnapshot(
                            tenant.Id, integrationKey, gwId, lockId,
                            DateTimeOffset.UtcNow, false, null, null, "Startup — no status received yet"));
                    }

                    if (gateways.Count > 0 || locksets.Count > 0)
                        _logger.LogInformation("MarkAllOffline: {GwCount} gateway, {LsCount} lockset offline. TenantId={Id}",
                            gateways.Count, locksets.Count, tenant.Id);
                    else
                        _logger.LogDebug("MarkAllOffline: no gateways or locksets found. TenantId={Id}", tenant.Id);
                }
                catch (Exception ex)
                {
                    // Catching per tenant lets the loop continue to the next tenant; cancellation
                    // thrown by the queries also ends up here and is logged instead of
                    // propagating.
                    _logger.LogInformation(ex, "MarkAllOffline error. TenantId={Id}", tenant.Id);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "MarkAllOffline General Error");
        }
    }

    /// <summary>
    /// Gets or creates the Gateway-type panel entity keyed by tenant, the Panel category and the
    /// gateway's database id; the same id, cast to uint, is given to the new entity.
    /// </summary>
    private IStatusEntity EnsureGatewayTracker(Guid tenantId, int dbId, string mac, int partitionId, int siteId) =>
        _statusTracker.GetOrAdd(
            tenantId,
            StatusEntityCategory.Panel,
            dbId,
            _ => new PanelStatusEntity(
                tenantId,
                (uint)dbId,
                mac,
                PanelEntityType.LocksetIntegration,
                partitionId,
                siteId,
                _timeProvider,
                _featureCache));

    /// <summary>
    /// A null becomes "", then the value is trimmed and upper-cased culture-invariantly, e.g. "
    /// ab-12 " becomes "AB-12".
    /// </summary>
    private static string Norm(string? s) => (s ?? "").Trim().ToUpperInvariant();

    /// <summary>
    /// Vendor levels 1–5 map in order from VeryLow to VeryStrong; 0, negatives and values above 5
    /// give null, meaning no signal is recorded.
    /// </summary>
    private static SignalStrength? MapSignalStrength(int vendorSignalStrength) =>
        vendorSignalStrength switch
        {
            1 => SignalStrength.Weak,
            2 => SignalStrength.Fair,
            3 => SignalStrength.Good,
            4 => SignalStrength.VeryGood,
            5 => SignalStrength.Excellent,
            _ => null
        };
}
