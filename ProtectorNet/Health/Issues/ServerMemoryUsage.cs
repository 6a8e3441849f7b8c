/*
 * Reports the server's physical memory use as a health status. RefreshAsync fetches memory info
 * from IServerStats, caches it in _memoryInfo and compares its usage percent with the warning and
 * critical thresholds. GetLocalizedMessage reads the cached info, so it returns the unknown
 * message until a refresh succeeds.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Native.Abstract;

namespace ProtectorNet.Health.Issues
{
    public class ServerMemoryUsage : TimerHealthIssue, IHealthIssue
    {
        private readonly IServerStats _serverStats;

        public ServerMemoryUsage(IServiceProvider serviceProvider, IServerStats serverStats, Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _serverStats = serverStats;
        }

        public override HealthIssueSource Source => HealthIssueSource.Server;
        public override HealthIssueType Type => HealthIssueType.ServerLowMemory;

        /// <summary>
        /// Null until a refresh gets a reading; a later missing reading keeps the previous one.
        /// </summary>
        private MemoryInfo? _memoryInfo;

        public override string GetLocalizedMessage(CultureInfo culture = null, IAdminSession session = null)
        {
            if (!_memoryInfo.HasValue)
                return Lang.Health.ResourceManager.GetString("ServerMemoryUsage_Unknown", culture);

            var usage = _memoryInfo.Value.GetPhysicalUsagePercent();
            return GetLocalizedMessage(usage.ToString(), culture, session);
        }

        /// <summary>
        /// Formats an already computed percent string, used both for the cached reading and for
        /// values passed in from outside.
        /// </summary>
        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null)
            => string.Format(Lang.Health.ResourceManager.GetString("ServerMemoryUsage", cultureInfo), value);

        public override async Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            var info = await _serverStats.GetMemoryUsage();
            // A missing reading leaves both the cached info and the current status as they were.
            if (!info.HasValue)
                return;

            _memoryInfo = info;
            var usage = _memoryInfo.Value.GetPhysicalUsagePercent();
            // Critical is checked first and both checks are inclusive, so usage equal to
            // WarningValue is already Warning.
            if (usage >= settings.CriticalValue)
                UpdateStatus(HealthStatus.Critical, usage.ToString());
            else if (usage >= settings.WarningValue)
                UpdateStatus(HealthStatus.Warning, usage.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, usage.ToString());
        }


    }
}
