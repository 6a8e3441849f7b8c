/*
 * Reads server memory statistics on each refresh and grades the physical usage percentage against
 * the configured warning and critical thresholds. The last successful reading is cached so
 * GetLocalizedMessage can show the percentage, or an unknown message before any reading succeeds.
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
    public class ServerMemoryUsage : TimerHealthIssue, IHealthIssue
    {
        private readonly IServerStats _serverStats;

        public override HealthIssueSource Source => HealthIssueSource.Server;
        public override HealthIssueType Type => HealthIssueType.ServerLowMemory;

        /// <summary>
        /// Null until the first successful reading; a later failed reading keeps the previous one.
        /// </summary>
        private MemoryInfo? _memoryInfo;

        public ServerMemoryUsage(IServiceProvider serviceProvider, IServerStats serverStats, Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _serverStats = serverStats;
        }

        public override string GetLocalizedMessage(CultureInfo culture = null)
        {
            if (!_memoryInfo.HasValue)
                return Lang.Health.ResourceManager.GetString("ServerMemoryUsage_Unknown", culture);

            int usage = _memoryInfo.Value.GetPhysicalUsagePercent();
            return GetLocalizedMessage(usage.ToString(), culture);
        }

        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null) => string.Format(Lang.Health.ResourceManager.GetString("ServerMemoryUsage", cultureInfo), value);

        public async override Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            MemoryInfo? info = await _serverStats.GetMemoryUsage();
            // A failed reading leaves both the cached value and the current status unchanged.
            if (!info.HasValue)
                return;

            _memoryInfo = info.Value;
            int usage = _memoryInfo.Value.GetPhysicalUsagePercent();

            // Critical is tested first and both tests are inclusive: with warning 80 and critical
            // 90, usage 85 gives Warning and usage 90 gives Critical.
            if (usage >= settings.CriticalValue)
                UpdateStatus(HealthStatus.Critical, usage.ToString());
            else if (usage >= settings.WarningValue)
                UpdateStatus(HealthStatus.Warning, usage.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, usage.ToString());
        }
    }
}
