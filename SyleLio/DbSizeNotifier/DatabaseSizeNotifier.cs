/*
 * Measures each tenant's database size and emails warnings when an Express database nears its
 * limit. GetDatabaseInfo opens a fresh service scope to reach the tenant database, queries its
 * version, edition and size, and derives a size limit and percent used; SQL Server results are
 * cached per tenant. A timer started in the constructor walks the enabled tenants each interval.
 * For each tenant, TenantReminderCheck reads the first Customer row for notification settings and
 * forces a fresh GetDatabaseInfo. When the threshold and frequency allow, it mails system admins
 * and the dealer through SendEmail, using HTML from BuildEmail, and then stamps
 * LastDatabaseNotify.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.DbSizeNotifier
{
    /// <summary>
    /// Singleton holding a per-tenant cache in a plain Dictionary, so concurrent callers share it
    /// under a lock on the cache.
    /// </summary>
    public class DatabaseSizeNotifier : IDbSizeNotifier
    {
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ILogger<DatabaseSizeNotifier> _log;
        /// <summary>
        /// Needed because this class is registered as a singleton: each database access creates its
        /// own scope, so the scoped tenant database locator and its context are disposed after use.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IDatabaseOperations _dbOperations;
        private readonly ITimeProvider _timeProvider;
        private readonly DatabaseOptions _databaseConfiguration;
        private readonly TimeSpan cacheLifespan;
        /// <summary>
        /// notifierTimer is created in the constructor and runs TimerElapsed every timerInterval.
        /// </summary>
        private readonly Timer notifierTimer;
        private readonly TimeSpan timerInterval;
        private readonly Dictionary<Guid, DatabaseInformation> cache = new();

        public DatabaseSizeNotifier(
            DBSizeNotifierConfiguration config,
            IDatabaseOperations dbOperations,
            ITimeProvider timeProvider,
            ILogger<DatabaseSizeNotifier> log,
            IServiceScopeFactory serviceScopeFactory,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            DatabaseOptions databaseConfiguration
        )
        {
            _timeProvider = timeProvider;
            var config1 = config;
            _log = log;
            _serviceScopeFactory = serviceScopeFactory;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _dbOperations = dbOperations;
            _timeProvider = timeProvider;
            _databaseConfiguration = databaseConfiguration;
            // A string that fails to parse leaves TimeSpan.Zero, so no cached entry is ever fresh
            // and every call queries the database.
            TimeSpan.TryParse(config1.CacheLifeSpan, out cacheLifespan);
            TimeSpan.TryParse(config1.TimerInterval, out timerInterval);
            // Checks begin once the singleton is first resolved, and the first tick comes one
            // interval later, e.g. 30 minutes with the default "00:30:00".
            notifierTimer = new Timer(TimerElapsed, null, timerInterval, timerInterval);
        }

        /// <summary>
        /// Maps the major.minor number parsed from the version string to a release name; 0.0 is
        /// what a failed parse leaves, and it gives an empty name.
        /// </summary>
        private static readonly Dictionary<double, string> versionMap = new()
        {
            {0.0, ""},
            {10.0, "2008"},
            {10.5, "2008 R2"},
            {11.0, "2012"},
            {12.0, "2014"},
            {13.0, "2016"},
            {14.0, "2017"},
            {15.0, "2019"}
        };

        /// <summary>
        /// A cached snapshot is returned only when force is false and the entry is younger than
        /// cacheLifespan; otherwise the result is built from the provider configured in
        /// DatabaseOptions.
        /// </summary>
        public async Task<DatabaseInformation> GetDatabaseInfo(Guid tenantId, bool force = false)
        {
            // The lock covers only this freshness check, so the database queries below run without
            // holding it.
            lock (cache)
            if (!force && cache.ContainsKey(tenantId) && _timeProvider.UtcNow() - cache[tenantId].QueriedOn < cacheLifespan)
                return cache[tenantId];

            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            // The located context lives only as long as this scope, which ends when the method
            // returns.
            ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);

            var dbVersion = await _dbOperations.QueryDatabaseVersion(db.Database.GetDbConnection());
            var dbEdition = await _dbOperations.QueryDatabaseEdition(db.Database.GetDbConnection());
            var dbSize = await _dbOperations.QueryDatabaseSize(db.Database.GetDbConnection());

            switch (_databaseConfiguration.DatabaseProvider)
            {
                case DatabaseProviderType.MSSQL:

                    // Reads the first four characters, e.g. "15.0.2000.5" gives "15.0", so 15.0,
                    // and "10.50.1600.1" gives "10.5", so 10.5. The en-US culture keeps '.' as the
                    // decimal separator. A string shorter than four characters throws, and
                    // unparsable text leaves version at 0.
                    double.TryParse(dbVersion[..4], System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("en-US"), out var version);

                    // Versions below 11 get 4 * 1024 = 4096 and later ones 10 * 1024 = 10240; this
                    // is the limit that dbSize is measured against.
                    var limit = 1024 * (version < 11 ? 4 : 10);

                    // Stores and returns the snapshot under the lock. Example: dbSize 5120.4 with
                    // limit 10240 gives Size 5120 and Percent 50.00. Express is a case-sensitive
                    // match on the edition text.
                    lock (cache) return cache[tenantId] = new DatabaseInformation
                    {
                        QueriedOn = _timeProvider.UtcNow(),
                        Product = "SQL Server " + (versionMap.Keys.Contains(version) ? versionMap[version] : ""),
                        Edition = dbEdition,
                        Express = dbEdition.Contains("Express"),
                        SizeLimit = limit,
                        Size = Math.Round(dbSize),
                        Percent = Math.Round(dbSize / limit * 100, 2)
                    };

                // Postgres snapshots are returned without entering the cache, so each call queries
                // again. Express false and Percent 0 mean TenantReminderCheck never warns for
                // them.
                case DatabaseProviderType.Postgre:
                    return new DatabaseInformation
                    {
                        Product = "Postgres",
                        QueriedOn = _timeProvider.UtcNow(),
                        Edition = dbVersion,
                        Express = false,
                        SizeLimit = int.MaxValue,
                        Size = dbSize,
                        Percent = 0
                    };

                default:
                    throw new NotImplementedException("DatabaseProvider");
            }
        }

        /// <summary>
        /// Runs on a thread-pool timer thread and checks tenants one after another. Each check logs
        /// its own failures, so one tenant's error does not end the loop.
        /// </summary>
        private async void TimerElapsed(object state)
        {
            // For each tenant, run size reminder if enabled
            foreach (TenantConfig tenant in _multiTenantConfigurationManager.GetEnabledTenants())
                await TenantReminderCheck(tenant.Id);
        }

        //If Tenant has database notification enabled and the database is near the threshold and enough
        //time has passed since the last e-mail send then notify configured recipients (system admins and dealer)
        private async Task TenantReminderCheck(Guid tenantId)
        {
            try
            {
                using IServiceScope scope = _serviceScopeFactory.CreateScope();
                ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);

                Customer customer = await db.Customers.FirstOrDefaultAsync();
                // Returns when there is no Customer row or both notification flags are off; either
                // flag alone is enough to continue.
                if (customer is not {NotifyDealerOfDatabaseSize: true} and not {NotifySystemAdminOfDatabaseSize: true})
                    return; // Reminding is disabled

                // Forced so that the decision uses a freshly queried size rather than a cached
                // one.
                DatabaseInformation info = await GetDatabaseInfo(tenantId, true);
                // Only Express editions are warned about. Example: Percent 79.5 with
                // DatabaseNotifyPercent 80 returns here, while 80.0 continues.
                if (!info.Express || info.Percent < customer.DatabaseNotifyPercent)
                    return; // No need to send warning

                _log.LogDebug("Tenant {0} database {1}% full and should be considered for warning notification",
                    tenantId, info.Percent);

                DateTime? lastNotify = customer.LastDatabaseNotify;
                // With no previous notification, the lifted addition yields null and the check
                // passes. Example: a last notify at 08:00 with frequency 24 sets the next allowed
                // time to 08:00 the following day, compared against UtcNow.
                DateTime? nextNotify = lastNotify + TimeSpan.FromHours(customer.DatabaseNotifyFrequency);
                if (nextNotify != null && nextNotify > _timeProvider.UtcNow())
                    return; // Too soon

                // The system-admin flag is tested inside the filter, so when it is off the list is
                // empty and only the dealer can be mailed.
                List<Administrator> admins = await db.Administrators.FilterSoftDeleted()
                    .Where(e => e.EmailAddress != null && customer.NotifySystemAdminOfDatabaseSize && e.SystemAdmin)
                    .ToListAsync();

                foreach (Administrator admin in admins)
                {
                    SendEmail(customer, admin.EmailAddress, BuildEmail(customer, info, admin.Name));
                    _log.LogInformation("Notified tenant {0} system admin {1} of database size", tenantId, admin.Name);
                }

                // Dealer mail needs both the flag and a non-empty address.
                if (customer.NotifyDealerOfDatabaseSize && !string.IsNullOrEmpty(customer.DealerEmail))
                {
                    SendEmail(customer, customer.DealerEmail, BuildEmail(customer, info, customer.DealerName));
                    _log.LogInformation("Notified dealer of tenant {0} database size", tenantId);
                }

                // Stamped after the sends even when no recipient qualified or SendEmail swallowed
                // a failure, so the next attempt waits a full DatabaseNotifyFrequency.
                customer.LastDatabaseNotify = _timeProvider.UtcNow();
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the exception object.
                _log.LogError("Failed to perform database size check for {0}: {1}", tenantId, ex.Message);
            }
        }

        /// <summary>
        /// Sends synchronously with the customer's own SMTP settings. Any failure, including an
        /// invalid address, is logged and not rethrown.
        /// </summary>
        private void SendEmail(Customer customer, string to, string message)
        {
            try
            {
                _log.LogDebug("Attempting to send database warning email to {0}", to);
                SmtpClient smtpClient = customer.EmailConfiguration.GetClient();

                MailMessage mailMessage = new()
                {
                    From = new MailAddress(customer.EmailConfiguration.ReplyAddress),
                    Subject = string.Format(Emails.DatabaseSize_Subject, Vendor.ProductName),
                    IsBodyHtml = true,
                    Body = message
                };
                mailMessage.To.Add(to);
                smtpClient.Send(mailMessage);
                _log.LogDebug("Sent database warning email successfully to {0}", to);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"Failed to send database warning email to {to}");
            }
        }

        private string BuildEmail(Customer customer, DatabaseInformation info, string receipent)
        {
            // Builds the text in two passes. The interpolation first inserts the resource texts,
            // and {{4}} survives it as a literal {4}. string.Format then fills {0} to {9} with
            // product name, percent, recipient (Generic.Unavailable when null), customer name,
            // local time, product, edition, size limit, frequency and notify percent, wherever
            // those placeholders appear. A stray brace in a resource text makes string.Format
            // throw.
            return string.Format(
$@"
                <!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{Emails.DatabaseSize_Subject}</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td colspan='4'>

                                    <h1 style='margin: 0 0 5px 0; padding: 0; color: #B15716; font-size: 20px'>{Emails.DatabaseSize_Subject}</h1>
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 6px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='text-align: right'>{{4}}
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='font-size: 16px;'>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <b style='color: #333; font-size: 16px;'>{Emails.DatabaseSubject_Greeting}</b>
                                    </p>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <p>{Emails.DatabaseSubject_Body}</p>
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='color: #333; font-size: 12px;'>{Emails.Notification_Message}</td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>",
                Vendor.ProductName, info.Percent, receipent ?? Generic.Unavailable, customer.Name, _timeProvider.Now(),
                info.Product, info.Edition, info.SizeLimit, customer.DatabaseNotifyFrequency,
                customer.DatabaseNotifyPercent);
        }
    }
}
