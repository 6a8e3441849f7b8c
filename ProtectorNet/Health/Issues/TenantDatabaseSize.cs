/*
 * Reports how full the tenant database is as a percentage and turns that into a health status.
 * RefreshAsync opens the tenant database and queries its version, edition and size through
 * IDatabaseOperations. It then picks a measure by provider: an edition containing "Express" is
 * measured against a size cap chosen from the version, while other SQL Server editions and MySQL
 * use server disk usage. The result is kept in _percent, passed as the status value and formatted
 * by GetLocalizedMessage.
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
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Native.Abstract;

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

        /// <summary>
        /// Last computed percentage, kept between refreshes and 0 before the first one.
        /// </summary>
        private decimal _percent;

        private DateTime? _lastBackup = null;

        public TenantDatabaseSize(
            ITenantDatabaseLocator tenantDatabaseLocator,
            IDatabaseOperations databaseOperations,
            IServerStats serverStats,
            DatabaseOptions options,
            IServiceProvider serviceProvider,
            Guid tenantId)
            : base(serviceProvider, tenantId)
        {
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _databaseOperations = databaseOperations;
            _serverStats = serverStats;
            _databaseConfiguration = options;
        }

        public override async Task RefreshAsync()
        {
            if (!TryGetSettings(out var settings))
                return;

            using (var db = await _tenantDatabaseLocator.LocateDatabase(TenantId))
            using (var connection = db.Database.GetDbConnection())
            {
                var dbVersion = await _databaseOperations.QueryDatabaseVersion(db.Database.GetDbConnection());
                var dbEdition = await _databaseOperations.QueryDatabaseEdition(db.Database.GetDbConnection());
                var dbSize = await _databaseOperations.QueryDatabaseSize(db.Database.GetDbConnection());

                // No other provider has a case, so for those _percent keeps its previous value and
                // the thresholds are checked against it.
                switch (_databaseConfiguration.DatabaseProvider)
                {
                    case DatabaseProviderType.MSSQL:
                        //https://learn.microsoft.com/en-us/sql/sql-server/editions-and-components-of-sql-server-2008-r2?view=sql-server-2008-r2

                        //https://learn.microsoft.com/en-us/sql/sql-server/editions-and-components-of-sql-server-2016?view=sql-server-ver16#sql-server-express-editions
                        if (dbEdition.Contains("Express"))
                        {
                            // Only the first four characters of the version string are parsed,
                            // using en-US rules so the decimal point reads the same on every
                            // server culture. A failed parse returns without any status update.
                            if (!double.TryParse(dbVersion.Substring(0, 4), NumberStyles.Any, new CultureInfo("en-US"), out var version))
                                return;

                            // A parsed version below 11 gives 1024 * 4 = 4096; anything else gives
                            // 1024 * 10 = 10240 as the divisor for dbSize.
                            var limit = 1024 * (version < 11 ? 4 : 10);
                            // Size as a percent of that cap, rounded to two places: a size of 2048
                            // against 4096 gives 50.
                            _percent = Math.Round(dbSize / limit * 100, 2);
                        }
                        else
                            _percent = await _serverStats.GetDiskUsage();
                        break;

                    case DatabaseProviderType.MySql:
                        _percent = await _serverStats.GetDiskUsage();
                        break;
                }

                // Critical is checked first and both thresholds are inclusive, so a percent equal
                // to CriticalValue is Critical.
                if (_percent >= settings.CriticalValue)
                {
                    UpdateStatus(HealthStatus.Critical, _percent.ToString());
                    return;
                }

                
                if (_percent >= settings.WarningValue)
                {
                    UpdateStatus(HealthStatus.Warning, _percent.ToString());
                    return;
                }

                UpdateStatus(HealthStatus.Healthy, _percent.ToString());
            }
        }

        public override string GetLocalizedMessage(CultureInfo culture = null, IAdminSession session = null) 
            => GetLocalizedMessage(_percent.ToString(), culture, session);

        /// <summary>
        /// The percent string is inserted as is, with no parsing or rounding here.
        /// </summary>
        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null) 
            => string.Format(Lang.Health.ResourceManager.GetString("TenantDatabaseSize", cultureInfo), value);
    }
}
