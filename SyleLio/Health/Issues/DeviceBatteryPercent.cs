/*
 * Tracks battery readings of one tenant's expander devices and raises a tenant-wide battery status
 * from them. Each status event updates a per-device record kept in `_devices` and then
 * re-evaluates every device against the configured thresholds. `RefreshAsync` only re-evaluates
 * the records already held. The message methods report how many devices are in the worst tier. The
 * count is passed as a string, so the same message can be rebuilt later from a stored value.
 */
using System.Collections.Concurrent;
using System.Globalization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.Health.Issues;

public class DeviceBatteryPercent : StatusHealthIssue
{
    public override HealthIssueType Type => HealthIssueType.DeviceLowBattery;

    public override HealthIssueSource Source => HealthIssueSource.Partition;

    /// <summary>
    /// Keyed by `StatusId`. Entries are only added, never removed here, so a device stays counted
    /// once seen.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceBatteryPercentInfo> _devices = [];

    public DeviceBatteryPercent(IServiceProvider serviceProvider, Guid tenantId)
        : base(serviceProvider, tenantId, ["BatteryPercent", "Battery"]) { }

    public override string GetLocalizedMessage(
        CultureInfo? cultureInfo = null,
        IAdminSession? session = null
    )
    {
        if (!TryGetSettings(out var settings))
            return "";

        // Only the worst tier is counted: with 2 critical and 3 warned devices the message reports
        // 2.
        var (_, value) = EvaluateHealth(settings);

        return GetLocalizedMessage(value.ToString(), cultureInfo, session);
    }

    public override string GetLocalizedMessage(
        string? value,
        CultureInfo? cultureInfo = null,
        IAdminSession? session = null
    )
    {
        // A null or non-numeric value gives an empty string. 0 and 1 have their own resources, and
        // any other number, negatives included, fills the plural format.
        if (!int.TryParse(value, out int val))
            return string.Empty;

        return val switch
        {
            0 => Lang.Health.ResourceManager.GetString("DeviceLowBattery_Zero", cultureInfo)!,
            1 => Lang.Health.ResourceManager.GetString("DeviceLowBattery_One", cultureInfo)!,
            _ => string.Format(
                Lang.Health.ResourceManager.GetString("DeviceLowBattery_Plural", cultureInfo)!,
                val
            ),
        };
    }

    public override Task RefreshAsync()
    {
        CheckLowBatteryStatus();

        return Task.CompletedTask;
    }

    protected override void OnStatus(
        IStatusEntity entity,
        StatusChangedEventArgs status
    )
    {
        if (entity.TenantId != TenantId)
            return;

        if (entity.Category != StatusEntityCategory.Door)
            return;

        // The record is created before the state is checked, so an event for an unrelated state
        // still adds a device with no readings, which evaluates as Normal.
        var statusData = _devices.GetOrAdd(
            entity.StatusId,
            (id) =>
                new DeviceBatteryPercentInfo
                {
                    PartitionId = entity.PartitionId,
                    Category = entity.Category,
                    StatusId = id,
                }
        );

        if (status.StateId == "BatteryPercent")
        {
            // An unparsable value keeps the previous reading and skips re-evaluation.
            if (!int.TryParse(status.StateValue, out int value))
                return;

            statusData.BatteryPercent = value;
        }
        else if (status.StateId == "Battery")
        {
            if (!Enum.TryParse(status.StateValue, true, out BatteryStatus batteryStatus))
                return;

            statusData.Battery = batteryStatus;
        }
        else
        {
            return;
        }

        CheckLowBatteryStatus();
    }

    /// <summary>
    /// Once a percentage has been received it decides alone and the enum status is ignored. A
    /// threshold of 0 disables its tier. With Critical 10 and Warning 25, a reading of 8 is
    /// Critical, 20 is Warned and 30 is Normal. Without a percentage, NotConnected or Unknown is
    /// Critical, Low is Warned, and null or anything else is Normal.
    /// </summary>
    private static HealthStatus EvaluateBattery(
        DeviceBatteryPercentInfo device,
        IHealthSettings settings
    ) =>
        device.BatteryPercent is { } bp
            ? (
                settings.CriticalValue != 0 && (bp <= settings.CriticalValue)
                    ? HealthStatus.Critical
                    : settings.WarningValue != 0 && (bp <= settings.WarningValue)
                        ? HealthStatus.Warning
                        : HealthStatus.Healthy
            )
            : device.Battery switch
            {
                BatteryStatus.NotConnected or BatteryStatus.Unknown
                    => HealthStatus.Critical,
                BatteryStatus.Low => HealthStatus.Warning,
                _ => HealthStatus.Healthy,
            };

    /// <summary>
    /// Returns the worst tier found and the number of devices in that tier. Normal always reports
    /// 0.
    /// </summary>
    private (HealthStatus, int) EvaluateHealth(IHealthSettings settings)
    {
        int warningCount = 0;
        int criticalCount = 0;

        foreach (var device in _devices.Values)
        {
            switch (EvaluateBattery(device, settings))
            {
                case HealthStatus.Critical:
                    criticalCount++;
                    break;
                case HealthStatus.Warning:
                    warningCount++;
                    break;
            }
        }

        if (criticalCount > 0)
            return (HealthStatus.Critical, criticalCount);
        else if (warningCount > 0)
            return (HealthStatus.Warning, warningCount);

        return (HealthStatus.Healthy, 0);
    }

    private void CheckLowBatteryStatus()
    {
        // Without settings, the last reported status is left unchanged.
        if (!TryGetSettings(out var settings))
            return;

        var (status, value) = EvaluateHealth(settings);
        UpdateStatus(status, value.ToString());
    }
}

/// <summary>
/// Holds the latest reading of one device. Both reading fields stay null until a valid event
/// arrives.
/// </summary>
public class DeviceBatteryPercentInfo
{
    public int PartitionId { get; set; }
    public StatusEntityCategory Category { get; set; }
    public string? StatusId { get; set; }
    public int? BatteryPercent { get; set; }
    public BatteryStatus? Battery { get; set; }
}
