/*
 * Reports server disk usage as a health status by reading it from IServerStats on each timer
 * refresh and comparing it with the tenant's warning and critical thresholds. The last reading is
 * kept in usage so that the parameterless GetLocalizedMessage can format it; it is 0 until the
 * first refresh.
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
    public class ServerDiskSpace : TimerHealthIssue, IHealthIssue
    {
        private readonly IServerStats _serverStats;
        private decimal usage = 0;

        public ServerDiskSpace(IServiceProvider serviceProvider, IServerStats serverStats, Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _serverStats = serverStats;
        }

        public override HealthIssueSource Source => HealthIssueSource.Server;
        public override HealthIssueType Type => HealthIssueType.ServerLowDiskSpace;



        public override string GetLocalizedMessage(CultureInfo culture = null, IAdminSession session = null)
            => GetLocalizedMessage(usage.ToString(), culture, session);
        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            // The value is inserted unchanged into the resource format, so callers decide its
            // precision.
            return string.Format(Lang.Health.ResourceManager.GetString("ServerDiskSpace", cultureInfo), value);
        }


        public override async Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            usage = await _serverStats.GetDiskUsage();

            // Critical is tested first and both tests use >=. With warning 80 and critical 90, a
            // reading of 85 is Warning and 90 is Critical, and a threshold of 0 matches every
            // reading.
            if (usage >= settings.CriticalValue)
                UpdateStatus(HealthStatus.Critical, usage.ToString());
            else if (usage >= settings.WarningValue)
                UpdateStatus(HealthStatus.Warning, usage.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, usage.ToString());
        }


    }
}
