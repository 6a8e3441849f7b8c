/*
 * Asks the database server when the tenant database was last backed up and grades the backup's age
 * in days against the warning and critical thresholds; no backup at all is Critical. The backup
 * time is stored as the status value in text form. GetLocalizedMessage parses it back and shows it
 * converted from UTC to local time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Issues
{
    public class TenantDatabaseBackup : TimerHealthIssue
    {
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly IDatabaseOperations _databaseOperations;

        public override HealthIssueSource Source => HealthIssueSource.Tenant;
        public override HealthIssueType Type => HealthIssueType.TenantDatabaseBackup;

        /// <summary>
        /// Null before the first refresh and whenever the query finds no backup.
        /// </summary>
        private DateTime? _lastBackup = null;

        public TenantDatabaseBackup(ITenantDatabaseLocator tenantDatabaseLocator, IDatabaseOperations databaseOperations, IServiceProvider serviceProvider, Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _databaseOperations = databaseOperations;
        }

        public async override Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            using MainDatabaseContext db = await _tenantDatabaseLocator.LocateDatabase(TenantId);
            using DbConnection dbConnection = db.Database.GetDbConnection();

            // The query gets the connection together with that connection's database name, so it
            // looks up backups of the tenant database itself.
            _lastBackup = await _databaseOperations.QueryLastDatabaseBackup(dbConnection, dbConnection.Database);

            // No recorded backup is Critical and publishes no value.
            if (!_lastBackup.HasValue)
                UpdateStatus(HealthStatus.Critical);
            else if ((DateTime.UtcNow - _lastBackup.Value).TotalDays >= settings.CriticalValue)
                UpdateStatus(HealthStatus.Critical, _lastBackup.Value.ToString());
            else if ((DateTime.UtcNow - _lastBackup.Value).TotalDays >= settings.WarningValue)
                UpdateStatus(HealthStatus.Warning, _lastBackup.Value.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, _lastBackup.Value.ToString());
        }

        /// <summary>
        /// A null _lastBackup turns into an empty string here, which the string overload renders as
        /// the "never" message.
        /// </summary>
        public override string GetLocalizedMessage(CultureInfo culture = null) => GetLocalizedMessage(_lastBackup.ToString(), culture);

        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null)
        {
            // Parsing uses the current culture, the same one DateTime.ToString used when the value
            // was stored.
            if (string.IsNullOrEmpty(value) || !DateTime.TryParse(value, out DateTime dbTime))
                return Lang.Health.ResourceManager.GetString("TenantDatabaseBackup_Never", cultureInfo);
            
            // The parsed time has no kind set, so ConvertTimeFromUtc treats it as UTC.
            var convertedDate = TimeZoneInfo.ConvertTimeFromUtc(dbTime, TimeZoneInfo.Local);
            return string.Format(Lang.Health.ResourceManager.GetString("TenantDatabaseBackup", cultureInfo), convertedDate);
        }        
    }
}
