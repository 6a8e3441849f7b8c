/*
 * Reads the server's disk usage from IServerStats on each timer refresh and maps it to a health
 * status using the tenant's warning and critical settings. The last reading is kept in usage so
 * the parameterless message can show it; before any refresh it shows 0. Both message overloads go
 * through one resource format, so a stored status value and the live reading are worded the same
 * way.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Native.Abstract;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Issues
{
    /// <summary>
    /// Reports disk usage against the configured thresholds, Critical taking precedence over
    /// Warning.
    /// </summary>
    public class ServerDiskSpace : TimerHealthIssue, IHealthIssue
    {
        private readonly IServerStats _serverStats;

        public override HealthIssueSource Source => HealthIssueSource.Server;
        public override HealthIssueType Type => HealthIssueType.ServerLowDiskSpace;

        /// <summary>
        /// Last reading from GetDiskUsage; it changes only when a refresh finds settings.
        /// </summary>
        private decimal usage = 0;

        public ServerDiskSpace(IServiceProvider serviceProvider, IServerStats serverStats, Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _serverStats = serverStats;
        }

        public override string GetLocalizedMessage(CultureInfo culture = null) => GetLocalizedMessage(usage.ToString(), culture);

        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null)
        {
            return string.Format(Lang.Health.ResourceManager.GetString("ServerDiskSpace", cultureInfo), value);
        }

        public async override Task RefreshAsync()
        {
            // Without settings for this tenant and type, neither the reading nor the status
            // changes.
            if (!TryGetSettings(out var settings))
                return;

            usage = await _serverStats.GetDiskUsage();

            // Thresholds are inclusive: usage equal to the critical value is Critical, not
            // Warning.
            if (usage >= settings.CriticalValue)
                UpdateStatus(HealthStatus.Critical, usage.ToString());
            else if (usage >= settings.WarningValue)
                UpdateStatus(HealthStatus.Warning, usage.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, usage.ToString());
        }
    }
}
