/*
 * Tracks which installed panels of the tenant are offline and reports Warning when any are,
 * Healthy when none are. RefreshAsync rebuilds the device map from the tenant database and the
 * current status tracker entries. OnStatus then flips single entries as status events arrive. Both
 * paths end in CheckOfflineCount, which publishes the offline count as the status value.
 * GetLocalizedMessage turns that count back into a zero, one or plural message.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Issues
{
    public class DeviceDisconnected : StatusHealthIssue
    {
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;

        public override HealthIssueType Type => HealthIssueType.DeviceDisconnected;
        public override HealthIssueSource Source => HealthIssueSource.Partition;

        /// <summary>
        /// Keyed by panel MAC address and shared by RefreshAsync and OnStatus; entries are mutated
        /// in place when status events arrive.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceConnectionInfo> _devices = new();

        public DeviceDisconnected(IServiceProvider serviceProvider, ITenantDatabaseLocator tenantDatabaseLocator, Guid tenantId)
            : base(serviceProvider, tenantId, "Connection")
        {
            _tenantDatabaseLocator = tenantDatabaseLocator;
        }

        public override string GetLocalizedMessage(CultureInfo cultureInfo = null)
        {
            // Counts offline entries and goes through the string overload, so live and stored
            // values render the same text.
            return GetLocalizedMessage(_devices.Values.Count(e => !e.Online).ToString(), cultureInfo);
        }

        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null)
        {
            // A value that is not an integer yields an empty message rather than an error.
            if (!int.TryParse(value, out int count))
                return string.Empty;

            if (count == 0)
                return Lang.Health.ResourceManager.GetString("DeviceDisconnected_Zero", cultureInfo);

            if (count == 1)
                return Lang.Health.ResourceManager.GetString("DeviceDisconnected_One", cultureInfo);

            // For example a count of 3 fills the plural resource's placeholder with 3.
            return string.Format(Lang.Health.ResourceManager.GetString("DeviceDisconnected_Plural", cultureInfo), count);
        }

        public override async Task RefreshAsync()
        {
            // Without settings for this tenant and issue type the device map is left as it was.
            if (!_settingsManager.TryGetSettings(TenantId, Type, out IHealthSettings _))
                return;

            using MainDatabaseContext db = await _tenantDatabaseLocator.LocateDatabase(TenantId);

            // Only installed panels that pass FilterSoftDeleted are read, projected to the three
            // columns used below.
            var dbPanels = await db.Panels.FilterSoftDeleted<HardwarePanel>().Where(e => e.Installed).Select(e => new
            {
                e.Id,
                e.PartitionId,
                e.PanelMacAddress
            }).ToListAsync();

            // Clearing first drops panels that were removed or uninstalled since the last refresh;
            // until the loop refills the map, OnStatus finds no match and ignores events.
            _devices.Clear();
            foreach (var dbPanel in dbPanels)
            {
                // A panel with no tracked status, or one that is not a PanelStatusEntity, gives
                // null and so is counted as offline.
                var status = _statusTracker.Get(TenantId, StatusEntityCategory.PanelStatus, dbPanel.Id) as PanelStatusEntity;

                // TryAdd keeps the first panel when two share a MAC address. StatusId is set to
                // the MAC, so OnStatus matches incoming entities by that address.
                _devices.TryAdd(dbPanel.PanelMacAddress, new DeviceConnectionInfo
                {
                    PartitionId = dbPanel.PartitionId,
                    Category = StatusEntityCategory.PanelStatus,
                    StatusId = dbPanel.PanelMacAddress,
                    Online = status?.Connection == ConnectionStatus.Online
                });
            }

            CheckOfflineCount();
        }

        protected override void OnStatus(IStatusEntity entity, StatusChangedEventArgs status)
        {
            // Linear search over all entries by category and status id; events for unknown devices
            // are ignored.
            var deviceInfo = _devices.Values.FirstOrDefault(e => e.Category == entity.Category && e.StatusId == entity.StatusId);
            if (deviceInfo == null)
                return;

            // Only the exact state "Offline" counts as offline; any other state value marks the
            // device online.
            deviceInfo.Online = status.StateValue != "Offline";
            CheckOfflineCount();
        }

        private void CheckOfflineCount()
        {
            // Without settings no status is published.
            if (!TryGetSettings(out var settings))
                return;

            var current = Status;
            int offline = _devices.Values.Count(e => !e.Online);

            // For example 2 offline panels give Warning with value "2"; none give Healthy with
            // "0".
            if (offline > 0)
                UpdateStatus(HealthStatus.Warning, offline.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, offline.ToString());
        }
    }

    /// <summary>
    /// Per-device entry in the DeviceDisconnected map; Online is the only field changed after
    /// creation.
    /// </summary>
    public class DeviceConnectionInfo
    {
        public int PartitionId { get; set; }
        public StatusEntityCategory Category { get; set; }
        public string StatusId { get; set; }
        public bool Online { get; set; }
    }
}
