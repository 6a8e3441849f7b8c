/*
 * Checks how long ago the tenant database was last backed up and reports the result as a health
 * status. RefreshAsync opens the tenant database, asks IDatabaseOperations for the last backup
 * time, stores it in _lastBackup and compares its age in days with the thresholds. The backup time
 * is passed as the status value in string form. GetLocalizedMessage parses it back, converts it
 * from UTC to local time and formats it for the admin session when one is given.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet.Health.Issues
{
    public class TenantDatabaseBackup : TimerHealthIssue
    {
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly IDatabaseOperations _databaseOperations;

        public override HealthIssueSource Source => HealthIssueSource.Tenant;
        public override HealthIssueType Type => HealthIssueType.TenantDatabaseBackup;

        private DateTime? _lastBackup = null;

        public TenantDatabaseBackup(
            ITenantDatabaseLocator tenantDatabaseLocator, 
            IDatabaseOperations databaseOperations, 
            IServiceProvider serviceProvider, 
            Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _databaseOperations = databaseOperations;
        }

        public override async Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            using (var db = await _tenantDatabaseLocator.LocateDatabase(TenantId))
            using (var connection = db.Database.GetDbConnection())
            {
                _lastBackup =  await _databaseOperations.QueryLastDatabaseBackup(connection, connection.Database);
                // No backup on record is Critical regardless of the thresholds. No value is
                // passed, so the message shows the never-backed-up text.
                if (!_lastBackup.HasValue)
                {
                    UpdateStatus(HealthStatus.Critical, null);
                    return;
                }

                // Age is measured against UtcNow, so the queried time is treated as UTC. With
                // warning 2 and critical 7, a backup 3.5 days old is Warning and one 7 days or
                // older is Critical.
                if ((DateTime.UtcNow - _lastBackup.Value).TotalDays >= settings.CriticalValue)
                {
                    UpdateStatus(HealthStatus.Critical, _lastBackup.Value.ToString());
                    return;
                }

                if ((DateTime.UtcNow - _lastBackup.Value).TotalDays >= settings.WarningValue)
                {
                    UpdateStatus(HealthStatus.Warning, _lastBackup.Value.ToString());
                    return;
                }

                UpdateStatus(HealthStatus.Healthy, _lastBackup.Value.ToString());
            }
        }

        /// <summary>
        /// With no backup, the nullable's ToString is empty, which the string overload maps to the
        /// Never message.
        /// </summary>
        public override string GetLocalizedMessage(CultureInfo culture = null, IAdminSession session = null) 
            => GetLocalizedMessage(_lastBackup.ToString(), culture, session);
        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            if (string.IsNullOrEmpty(value) || !DateTime.TryParse(value, out var utcBackup))
                return Lang.Health.ResourceManager.GetString("TenantDatabaseBackup_Never", cultureInfo);

            // The parsed value is taken as UTC, matching the comparison in RefreshAsync, and shown
            // in the server's local time zone.
            var localBackup = TimeZoneInfo.ConvertTimeFromUtc(utcBackup, TimeZoneInfo.Local);
            // With a session, the admin's date format is applied; otherwise string.Format formats
            // the DateTime with the current culture.
            return string.Format(Lang.Health.ResourceManager.GetString("TenantDatabaseBackup", cultureInfo), session != null ? localBackup.ToAdminDateTimeFormat(session) : (object)localBackup);
        }
    }
}
