/*
 * Queries the vendor service for gateway and lock status on demand and feeds the results into
 * local status tracking. ReadLockStatusAsync posts a lock status command through the cached
 * session, then copies a positive battery value onto the lock's door entity under its gateway
 * panel. The two Request methods first load the enabled config from the tenant database and
 * decrypt it when needed. If the request throws, they write an offline snapshot to the integration
 * status store instead of passing the error on. A failed battery badge update is logged at debug
 * level and never fails the status read.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using DomainModels = ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

/// <summary>Anlık API sorguları.</summary>
public sealed class DormaStatusRequester : IStatusRequester
{
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly LocksetConfigJsonCrypto _crypto;
    private readonly DormaSessionManager _sessionManager;
    private readonly LocksetIntegrationStatusStore _statusStore;
    private readonly IStatusTracker _statusTracker;
    private readonly IPanelDataManager _panelDataManager;
    private readonly ITimeProvider _timeProvider;
    private readonly IDeviceFeatureCache _featureCache;
    private readonly ILogger<DormaStatusRequester> _logger;

    /// <summary>
    /// Every lookup and snapshot in this class builds this same key, so the entries written here
    /// all share one integration key.
    /// </summary>
    public IntegrationKey IntegrationKey => IntegrationKey.From("Dorma");

    public DormaStatusRequester(
        DormaHttpClient httpClient,
        ITenantDatabaseLocator dbLocator,
        LocksetConfigJsonCrypto crypto,
        DormaSessionManager sessionManager,
        LocksetIntegrationStatusStore statusStore,
        IStatusTracker statusTracker,
        IPanelDataManager panelDataManager,
        ITimeProvider timeProvider,
        IDeviceFeatureCache featureCache,
        ILogger<DormaStatusRequester> logger)
    {
        _sessionManager = sessionManager;
        _dbLocator = dbLocator;
        _crypto = crypto;
        _statusStore = statusStore;
        _statusTracker = statusTracker;
        _panelDataManager = panelDataManager;
        _timeProvider = timeProvider;
        _featureCache = featureCache;
        _logger = logger;
    }

    /// <summary>
    /// The caller supplies config JSON that is already decrypted, and the session comes from the
    /// manager keyed by integrationConfigId. The lock id is URL-escaped before it goes into the
    /// path. Exceptions from the post reach the caller unchanged.
    /// </summary>
    public async Task<DomainModels.LockStatusDto> ReadLockStatusAsync(
        Guid tenantId, int integrationConfigId, string configJson,
        string lockId, int commandId, CancellationToken ct = default)
    {
        var session = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        var status = await session.PostAsync<DomainModels.LockStatusDto>(
            DormaEndpoints.LockStatus(Uri.EscapeDataString(lockId)),
            new CommandOnlyRequest(commandId), ct);

        // Runs only after a response arrives, so a failed request skips the badge update entirely.
        await ApplyBatteryBadgeAsync(tenantId, lockId, status.BatteryStatus);
        return status;
    }

    private async Task ApplyBatteryBadgeAsync(Guid tenantId, string lockId, int battery)
    {
        // Zero or negative battery values count as absent and leave the existing badge untouched.
        if (battery <= 0) return;
        try
        {
            // A lock with no mapped door, or a door with no parent panel, is skipped without
            // logging.
            var door = await _panelDataManager.FindLocksetIntegrationDoor(tenantId, IntegrationKey.From("Dorma"), lockId);
            if (door?.ParentPanel == null) return;

            // Creates the panel status entity as CoreLockset the first time it is seen, so a badge
            // can be set even if the gateway was not tracked before.
            var gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, door.ParentPanel.Id,
                _ => new PanelStatusEntity(tenantId, (uint)door.ParentPanel.Id, door.ParentPanel.PanelMacAddress,
                    PanelEntityType.LocksetIntegration, door.ParentPanel.PartitionId, door.ParentPanel.SiteId, _timeProvider, _featureCache));

            // The door child is fetched or created, and only a DoorStatusEntity receives the
            // battery value.
            if (gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id,
                    DoorEntityType.LocksetIntegration.ToString()) is DoorStatusEntity locksetStatus)
            {
                locksetStatus.Battery = DormaRules.ToBatteryStatus(battery);
            }
        }
        catch (Exception ex)
        {
            // Any failure in the door lookup or the tracker stops here, so the status already read
            // is still returned.
            _logger.LogDebug(ex, "Battery badge update failed. LockId={LockId}", lockId);
        }
    }

    /// <summary>
    /// Returns null when the config is missing, disabled, or blank after decryption. Both Request
    /// methods then return without error.
    /// </summary>
    private async Task<string?> LoadConfigJsonAsync(Guid tenantId, int configId, CancellationToken ct)
    {
        using var db = await _dbLocator.LocateDatabase(tenantId);
        var configJson = await db.LocksetIntegrationConfigs
            .Where(c => c.Id == configId && c.IsEnabled)
            .Select(c => c.ConfigJson)
            .FirstOrDefaultAsync(ct);
        if (configJson is not null && _crypto.IsEncrypted(configJson)) configJson = _crypto.Decrypt(configJson);
        return string.IsNullOrWhiteSpace(configJson) ? null : configJson;
    }

    public async Task RequestGatewayStatusAsync(Guid tenantId, int configId, string gatewayId, CancellationToken ct)
    {
        var configJson = await LoadConfigJsonAsync(tenantId, configId, ct);
        if (configJson is null) return;
        if (_crypto.IsEncrypted(configJson)) configJson = _crypto.Decrypt(configJson);
        // Uses the same configId key as ReadLockStatusAsync, so gateway and lock requests share
        // one cached session per config.
        var session = _sessionManager.GetOrCreate(configId, configJson);

        try
        {
            // The response body is not read. Only success or an exception matters here.
            await session.PostAsync(
                $"{DormaEndpoints.GatewayStatus(Uri.EscapeDataString(gatewayId))}",
                new CommandEmptyRequest(), ct);
        }
        catch (Exception ex)
        {
            _logger.LogError("Gateway status request failed: {Reason}. GatewayId={Gw} ConfigId={Cfg}",
                ex.Message, gatewayId, configId);
            _logger.LogDebug(ex, "Gateway status request failed detail. GatewayId={Gw} ConfigId={Cfg}", gatewayId, configId);

            var integrationKey = IntegrationKey.From("Dorma");
            // Gateway ids are trimmed and upper-cased before the store lookup, so " gw1 " and
            // "GW1" reach the same entry.
            var normalizedGwId = gatewayId.Trim().ToUpperInvariant();
            var existing = _statusStore.GetGateway(tenantId, integrationKey, normalizedGwId);
            // An existing snapshot keeps its other fields and only sets IsOnline to false.
            // Otherwise a new offline snapshot uses the normalized id for both id fields and the
            // current UTC time.
            var offline = existing is not null
                ? existing with { IsOnline = false }
                : new GatewayStatusSnapshot(tenantId, integrationKey, normalizedGwId, normalizedGwId,
                    DateTimeOffset.UtcNow, false);
            _statusStore.UpsertGateway(offline);
        }
    }

    public async Task RequestLockStatusAsync(Guid tenantId, int configId, string gatewayId, string lockId, CancellationToken ct)
    {
        var configJson = await LoadConfigJsonAsync(tenantId, configId, ct);
        if (configJson is null) return;
        if (_crypto.IsEncrypted(configJson)) configJson = _crypto.Decrypt(configJson);
        // The previous snapshot is read before the request, so the catch block can mark it offline
        // while keeping its other fields.
        var existing = _statusStore.GetLock(tenantId, IntegrationKey.From("Dorma"), gatewayId, lockId);
        try
        {
            // On success ReadLockStatusAsync also updates the battery badge. The literal 22 is
            // passed through as its commandId.
            await ReadLockStatusAsync(tenantId, configId, configJson, lockId, 22, ct);
        }
        catch (Exception)
        {
            // Any exception marks the lock offline and is neither logged nor rethrown.
            var offline = existing is not null
                ? existing with { IsOnline = false }
                : new LockStatusSnapshot(tenantId, IntegrationKey.From("Dorma"), gatewayId, lockId, DateTimeOffset.UtcNow, false);
            _statusStore.UpsertLock(offline);
        }
    }
}
