/*
 * Computes a usage percentage for the tenant database and grades it against the warning and
 * critical thresholds. On SQL Server Express it is the database size measured against the
 * edition's size cap, chosen by server version. On other SQL Server editions and on MySQL it is
 * the server's disk usage. For PostgreSQL no percentage is computed. The percentage is kept in
 * _percent and published as the status value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Native.Abstract;
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Issues
{
    public class TenantDatabaseSize : TimerHealthIssue
    {
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IServerStats _serverStats;
        private readonly DatabaseOptions _databaseConfiguration;

        public override HealthIssueSource Source => HealthIssueSource.Tenant;
        public override HealthIssueType Type => HealthIssueType.TenantDatabaseSize;

        private DateTime? _lastBackup = null;
        /// <summary>
        /// Kept between refreshes and starts at 0; the PostgreSQL branch never sets it, so that
        /// provider is graded on 0.
        /// </summary>
        private decimal _percent;

        public TenantDatabaseSize(ITenantDatabaseLocator tenantDatabaseLocator, IDatabaseOperations databaseOperations, IServerStats serverStats, DatabaseOptions options, IServiceProvider serviceProvider, Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _databaseOperations = databaseOperations;
            _serverStats = serverStats;
            _databaseConfiguration = options;
        }

        public async override Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            using MainDatabaseContext db = await _tenantDatabaseLocator.LocateDatabase(TenantId);
            using DbConnection dbConnection = db.Database.GetDbConnection();

            // Version, edition and size are all queried before the provider is checked, even on
            // branches that do not use them.
            string dbVersion = await _databaseOperations.QueryDatabaseVersion(db.Database.GetDbConnection());
            string dbEdition = await _databaseOperations.QueryDatabaseEdition(db.Database.GetDbConnection());
            decimal dbSize = await _databaseOperations.QueryDatabaseSize(db.Database.GetDbConnection());
            
            switch (_databaseConfiguration.DatabaseProvider)
            {
                case DatabaseProviderType.MSSQL:
                    {
                        // Express editions are graded against their size cap instead of disk
                        // usage.
                        if (dbEdition.Contains("Express"))
                        {
                            // The first four characters are parsed with en-US rules so the dot is
                            // the decimal point: "10.50…" gives 10.5 and "15.0…" gives 15. If
                            // parsing fails, the method returns without updating the status.
                            if (!double.TryParse(dbVersion.Substring(0, 4), NumberStyles.Any, new CultureInfo("en-US"), out double version))
                                return;

                            // Versions below 11 get 4 × 1024 and later ones 10 × 1024; dbSize must
                            // be in the matching unit. For example, a size of 2048 against 10240
                            // gives 20.00.
                            int limit = 1024 * (version < 11 ? 4 : 10);
                            _percent = Math.Round((decimal)dbSize / limit * 100, 2);
                        }
                        else
                            _percent = await _serverStats.GetDiskUsage();
                    }
                    break;
                case DatabaseProviderType.MySql:
                    _percent = await _serverStats.GetDiskUsage();
                    break;
                case DatabaseProviderType.Postgre:
                    break;
            }

            // Inclusive thresholds with Critical tested first, the same as the other timer issues.
            if (_percent >= settings.CriticalValue)
                UpdateStatus(HealthStatus.Critical, _percent.ToString());
            else if (_percent >= settings.WarningValue)
                UpdateStatus(HealthStatus.Warning, _percent.ToString());
            else
                UpdateStatus(HealthStatus.Healthy, _percent.ToString());
        }

        public override string GetLocalizedMessage(CultureInfo culture = null) => GetLocalizedMessage(_percent.ToString(), culture);

        /// <summary>
        /// The value is inserted as given, with no parsing or formatting.
        /// </summary>
        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null) => string.Format(Lang.Health.ResourceManager.GetString("TenantDatabaseSize", cultureInfo), value);
    }
}
