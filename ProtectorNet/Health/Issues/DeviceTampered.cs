/*
 * Tracks the tamper state of every installed panel of one tenant and turns the share of tampered
 * panels into a health status. RefreshAsync rebuilds the shared _devices map from the tenant
 * database and the status tracker, and OnStatus then flips single entries as status changes arrive
 * for the "Tamper" name handed to the base class. Both paths end in CheckTamperCount, which
 * reports the tampered count as the status value. GetLocalizedMessage turns that count back into a
 * zero, one or plural message.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Health.Issues
{
    public class DeviceTampered : StatusHealthIssue
    {
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        public override HealthIssueType Type => HealthIssueType.DeviceTampered;
        public override HealthIssueSource Source => HealthIssueSource.Security;

        /// <summary>
        /// Keyed by panel MAC address, which is also each entry's StatusId, and written by both
        /// RefreshAsync and OnStatus.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceTamperInfo> _devices = new ConcurrentDictionary<string, DeviceTamperInfo>();
        public DeviceTampered(IServiceProvider serviceProvider, ITenantDatabaseLocator tenantDatabaseLocator, Guid tenantId)
            : base(serviceProvider, tenantId,
                new[] { "Tamper" })
        {
            _tenantDatabaseLocator = tenantDatabaseLocator;
        }

        public override string GetLocalizedMessage(CultureInfo cultureInfo = null, IAdminSession session = null)
            => GetLocalizedMessage(_devices.Values.Count(e => e.Tampered).ToString(), cultureInfo, session);

        /// <summary>
        /// Parses the count produced by CheckTamperCount. A value that is not an integer yields an
        /// empty message, 0 and 1 get their own resources, and larger counts fill the plural
        /// format.
        /// </summary>
        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            if (!int.TryParse(value, out var count))
                return string.Empty;

            if (count == 0)
                return Lang.Health.ResourceManager.GetString("DeviceTampered_Zero", cultureInfo);

            if (count == 1)
                return Lang.Health.ResourceManager.GetString("DeviceTampered_One", cultureInfo);

            return string.Format(Lang.Health.ResourceManager.GetString("DeviceTampered_Plural", cultureInfo), count);
        }

        protected override void OnStatus(IStatusEntity entity, StatusChangedEventArgs status)
        {
            // Only devices loaded by the last RefreshAsync are matched, so events for unknown
            // panels are ignored and leave the status unchanged.
            var device = _devices.Values.FirstOrDefault(e => e.Category == entity.Category && e.StatusId == entity.StatusId);
            if (device == null)
                return;

            // Any state other than "Normal" counts as tampered.
            device.Tampered = status.StateValue != "Normal";

            CheckTamperCount();
        }

        private void CheckTamperCount()
        {
            if (!TryGetSettings(out var settings))
                return;

            var tampered = 0;
            var percent = 0;

            if (_devices != null && !_devices.IsEmpty)
            {
                tampered = _devices.Values.Count(e => e.Tampered);
                // Integer percent of all tracked panels, rounded down: 3 tampered of 8 gives 300 /
                // 8 = 37.
                percent = (tampered * 100) / _devices.Count;
            }

            // A threshold of 0 switches that level off, but with WarningValue 0 a single tampered
            // panel still raises Warning. With warning 20 and critical 50, 37 percent gives
            // Warning and 50 or more gives Critical.
            if (settings.CriticalValue != 0 && settings.CriticalValue <= percent)
                UpdateStatus(HealthStatus.Critical, tampered.ToString());
            else if ((settings.WarningValue != 0 && settings.WarningValue <= percent) || (settings.WarningValue == 0 && tampered > 0))
                UpdateStatus(HealthStatus.Warning, tampered.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, tampered.ToString());
        }

        public override async Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            using var dbValue = await _tenantDatabaseLocator.LocateDatabase(TenantId);

            var panels = await dbValue.Panels
                .FilterSoftDeleted()
                .Where(e => e.Installed)
                .Select(e => new
                {
                    e.Id,
                    e.PartitionId,
                    e.PanelMacAddress,
                }).ToListAsync();

            // Entries are rebuilt from scratch so that panels removed or uninstalled since the
            // last refresh drop out.
            _devices.Clear();

            foreach (var panel in panels)
            {
                // Seeds the tamper flag from the tracker. A missing entry, or one that is not a
                // PanelStatusEntity, counts as not tampered.
                var status = _statusTracker.Get(TenantId, StatusEntityCategory.Panel, panel.Id) as PanelStatusEntity;
                // TryAdd keeps the first panel when two share a MAC address.
                _devices.TryAdd(panel.PanelMacAddress, new DeviceTamperInfo
                {
                    PartitionId = panel.PartitionId,
                    Category = StatusEntityCategory.Panel,
                    Tampered = status?.Tamper == TamperStatus.Tamper,
                    StatusId = panel.PanelMacAddress
                });
            }
            CheckTamperCount();
        }
    }

    /// <summary>
    /// Per-panel record kept in _devices. Category and StatusId identify it against incoming status
    /// events.
    /// </summary>
    public class DeviceTamperInfo
    {
        public int PartitionId { get; set; }
        public StatusEntityCategory Category { get; set; }
        public string StatusId { get; set; }
        public bool Tampered { get; set; }
    }


}
