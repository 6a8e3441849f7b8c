/*
 * Watches the connection state of one tenant's installed panels and raises warning or critical
 * status from the share that is offline. `RefreshAsync` rebuilds the device set from the tenant
 * database and seeds each panel's state from the status tracker. `OnStatus` only updates devices
 * already in that set, so events count only after a refresh has loaded the panels.
 * `CheckOfflineCount` turns the set into an offline count and percentage and compares the
 * percentage with the thresholds.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.Lang;
using ProtectorNet.Native.Abstract;

namespace ProtectorNet.Health.Issues;

public class DeviceDisconnected : StatusHealthIssue
{
    public override HealthIssueType Type => HealthIssueType.DeviceDisconnected;

    public override HealthIssueSource Source => HealthIssueSource.Partition;

    /// <summary>
    /// Keyed by panel MAC address and replaced on every refresh.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceConnectionInfo> _devices = [];
    private readonly ITenantDatabaseLocator _tenantDatabaseLocator;

    public DeviceDisconnected(
        IServiceProvider serviceProvider,
        ITenantDatabaseLocator tenantDatabaseLocator,
        Guid tenantId
    )
        : base(serviceProvider, tenantId, ["Connection"])
    {
        _tenantDatabaseLocator = tenantDatabaseLocator;
    }

    public override string GetLocalizedMessage(
        CultureInfo? cultureInfo = null,
        IAdminSession? session = null
    ) =>
        GetLocalizedMessage(
            _devices.Values.Count(e => !e.Online).ToString(),
            cultureInfo,
            session
        );

    public override string GetLocalizedMessage(
        string? value,
        CultureInfo? cultureInfo = null,
        IAdminSession? session = null
    )
    {
        if (!int.TryParse(value, out int val))
            return string.Empty;

        return val switch
        {
            0 => Lang.Health.ResourceManager.GetString("DeviceDisconnected_Zero", cultureInfo)!,
            1 => Lang.Health.ResourceManager.GetString("DeviceDisconnected_One", cultureInfo)!,
            _ => string.Format(
                Lang.Health.ResourceManager.GetString("DeviceDisconnected_Plural", cultureInfo)!,
                val
            ),
        };
    }

    protected override void OnStatus(
        IStatusEntity entity,
        StatusChangedEventArgs status
    )
    {
        // Linear search by category and `StatusId`. Devices not loaded by a refresh are ignored,
        // not added.
        var device = _devices.Values.FirstOrDefault(e =>
            e.Category == entity.Category && e.StatusId == entity.StatusId
        );

        if (device is null)
            return;

        // Every state value except "Offline" counts as online.
        device.Online = status.StateValue != "Offline";
        CheckOfflineCount();
    }

    private void CheckOfflineCount()
    {
        if (!TryGetSettings(out var settings))
            return;

        int percent = 0;
        int count = 0;

        // An empty set leaves percent and count at 0, which avoids dividing by zero.
        if (_devices is { IsEmpty: false })
        {
            count = _devices.Values.Count(e => !e.Online);
            // Integer division truncates: 1 of 3 offline gives 33.
            percent = count * 100 / _devices.Count;
        }

        // With Critical 50, Warning 20 and 3 of 10 panels offline, percent is 30, so the status is
        // Warned. A warning threshold of 0 warns on any offline panel, and a critical threshold of
        // 0 never raises Critical.
        if (settings.CriticalValue != 0 && percent >= settings.CriticalValue)
            UpdateStatus(HealthStatus.Critical, count.ToString());
        else if (
            (settings.WarningValue != 0 && percent >= settings.WarningValue)
            || (settings.WarningValue == 0 && count > 0)
        )
            UpdateStatus(HealthStatus.Warning, count.ToString());
        else
            UpdateStatus(HealthStatus.Healthy, count.ToString());
    }

    public override async Task RefreshAsync()
    {
        // Settings only gate the refresh here. `CheckOfflineCount` reads them again itself.
        if (
            !_settingsManager.TryGetSettings(
                TenantId,
                HealthIssueType.DeviceDisconnected,
                out var settings
            )
        )
        {
            return;
        }

        using (var dbContext = await _tenantDatabaseLocator.LocateDatabase(TenantId))
        {
            // Only installed panels that are not soft-deleted are loaded, projected to the three
            // fields needed.
            var result = await dbContext
                .Panels.FilterSoftDeleted()
                .Where(e => e.Installed)
                .Select(e => new
                {
                    e.Id,
                    e.PartitionId,
                    e.PanelMacAddress,
                })
                .ToListAsync();

            // Clearing before refilling drops panels that were removed or uninstalled. An event
            // arriving in between finds no device and is ignored.
            _devices.Clear();

            foreach (var entity in result)
            {
                // A panel with no tracked status, or one that is not a `PanelStatusEntity`, starts
                // offline.
                var panelStatusEntity =
                    _statusTracker.Get(
                        TenantId,
                        StatusEntityCategory.Panel,
                        entity.Id
                    ) as PanelStatusEntity;

                // `TryAdd` keeps the first panel when two share a MAC address.
                _devices.TryAdd(
                    entity.PanelMacAddress,
                    new DeviceConnectionInfo
                    {
                        PartitionId = entity.PartitionId,
                        Category = StatusEntityCategory.Panel,
                        StatusId = entity.PanelMacAddress,
                        Online = panelStatusEntity?.Connection == ConnectionStatus.Online,
                    }
                );
            }

            this.CheckOfflineCount();
        }
    }
}

/// <summary>
/// `Online` defaults to false, so a new record counts as offline until set.
/// </summary>
public class DeviceConnectionInfo
{
    public int PartitionId { get; set; }
    public StatusEntityCategory Category { get; set; }
    public string? StatusId { get; set; }
    public bool Online { get; set; }
}
