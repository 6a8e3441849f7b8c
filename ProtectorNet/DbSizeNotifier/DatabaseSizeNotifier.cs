/*
 * Builds a per-tenant snapshot of the database's product, edition, size and fill percentage, and
 * emails warnings when a free-edition database crosses the customer's threshold. GetDatabaseInfo
 * resolves the tenant database in a fresh DI scope, runs three queries on its connection and, for
 * SQL Server only, stores the result in a concurrent cache keyed by tenant id. TimerElapsed walks
 * the enabled tenants; each check reads the customer's settings, forces a fresh snapshot, emails
 * system admins and the dealer, then saves the notify time so the next warning waits out the
 * customer's frequency.
 */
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
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.DbSizeNotifier
{
    public class DatabaseSizeNotifier : IDbSizeNotifier
    {
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ILogger<DatabaseSizeNotifier> _log;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IDatabaseOperations _dbOperations;
        private readonly ITimeProvider _timeProvider;
        private readonly DatabaseOptions _databaseConfiguration;

        /// <summary>
        /// Entries are overwritten by the next query for that tenant and never removed; only SQL
        /// Server snapshots are stored here.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DatabaseInformation> cache = new();
        private readonly TimeSpan cacheLifespan, timerInterval;
        private readonly Timer notifierTimer;

        public DatabaseSizeNotifier(DBSizeNotifierConfiguration config,
                                    IDatabaseOperations dbOperations,
                                    ITimeProvider timeProvider,
                                    ILogger<DatabaseSizeNotifier> log,
                                    IServiceScopeFactory serviceScopeFactory,
                                    IMultiTenantConfigurationManager multiTenantConfigurationManager,
                                    DatabaseOptions databaseConfiguration)
        {
            _timeProvider                   = timeProvider;
            var cfg                         = config;
            _log                            = log;
            _serviceScopeFactory            = serviceScopeFactory;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _dbOperations                   = dbOperations;
            _timeProvider                   = timeProvider;
            _databaseConfiguration          = databaseConfiguration;

            // A string that fails to parse leaves TimeSpan.Zero, and then the age test in
            // GetDatabaseInfo fails for every entry, so every call queries the database.
            TimeSpan.TryParse(cfg.CacheLifeSpan, out cacheLifespan);
            TimeSpan.TryParse(cfg.TimerInterval, out timerInterval);

            notifierTimer = new Timer(TimerElapsed, null, timerInterval, timerInterval);
        }

        /// <summary>
        /// Returns the cached snapshot only when force is false and the entry is younger than
        /// cacheLifespan. For example, with the default five minutes an entry read at 10:00 is
        /// reused at 10:04 and replaced at 10:05.
        /// </summary>
        public async Task<DatabaseInformation> GetDatabaseInfo(Guid tenantId, bool force = false)
        {
            if (!force && cache.TryGetValue(tenantId, out var cached) && _timeProvider.UtcNow() - cached.QueriedOn < cacheLifespan)
                return cached;

            // The notifier is a singleton, so the scoped tenant database locator comes from a
            // scope created per call; the scope and the located context are disposed on return.
            using var scope = _serviceScopeFactory.CreateScope();

            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            using var db = await dbLocator.LocateDatabase(tenantId);

            var dbVersion = await _dbOperations.QueryDatabaseVersion(db.Database.GetDbConnection());
            var dbEdition = await _dbOperations.QueryDatabaseEdition(db.Database.GetDbConnection());
            var dbSize = await _dbOperations.QueryDatabaseSize(db.Database.GetDbConnection());


            switch (_databaseConfiguration.DatabaseProvider)
            {
                case DatabaseProviderType.MSSQL:
                // The first four characters are parsed with en-US rules, so "15.0..." gives 15 and
                // "10.50..." gives 10.5; a failed parse leaves 0, which takes the 4096 limit and
                // the empty entry in versionMap. A version string shorter than four characters
                // makes Substring throw.
                double.TryParse(dbVersion.Substring(0, 4), NumberStyles.Any, new CultureInfo("en-US"), out var version);
                // From https://docs.microsoft.com/en-us/sql/sql-server/maximum-capacity-specification-for-sql-server
                // Express limit usually is 10GB. 4GB for pre-2012 versions
                var limit = 1024 * (version < 11D ? 4 : 10);

                // Size is rounded to a whole number and Percent to two places, both with banker's
                // rounding; for example, a size of 5120 against a limit of 10240 gives 50.00. A
                // version missing from versionMap leaves the product as "SQL Server " with no
                // year. The assignment caches and returns the same object.
                return cache[tenantId] = new DatabaseInformation
                {
                    QueriedOn = _timeProvider.UtcNow(),
                    Product = "SQL Server " + (versionMap.Keys.Contains(version) ? versionMap[version] : ""),
                    Edition = dbEdition,
                    Express = dbEdition.Contains("Express"),
                    SizeLimit = limit,
                    Size = Math.Round(dbSize),
                    Percent = Math.Round(dbSize / limit * 100M, 2)
                };
                // This snapshot is never cached, so each call queries again; Express false keeps
                // these tenants out of the warning check.
                case DatabaseProviderType.Postgre:
                return new DatabaseInformation()
                {
                    Product = "Postgres", 
                    QueriedOn = _timeProvider.UtcNow(),
                    Edition = dbVersion, 
                    Express = false, 
                    SizeLimit = Int32.MaxValue, 
                    Size = dbSize, 
                    Percent = 0M
                };
                default:
                    // Inside a reminder check this exception is caught and logged for that tenant.
                    throw new NotImplementedException("DatabaseProvider");
            }

        }

        /// <summary>
        /// Tenants are checked one after another; each check catches its own exceptions, so one
        /// failing tenant does not stop the loop.
        /// </summary>
        private async void TimerElapsed(object state)
        {
            foreach (var tenant in _multiTenantConfigurationManager.GetEnabledTenants())
                await TenantReminderCheck(tenant.Id);
        }

        /// <summary>
        /// Keys match the parsed version from GetDatabaseInfo; the 0 entry matches a failed parse.
        /// </summary>
        static readonly Dictionary<double, string> versionMap = new()
        {
            { 0, "" },
            { 10, "2008" },
            { 10.5, "2008 R2" },
            { 11, "2012" },
            { 12, "2014" },
            { 13, "2016" },
            { 14, "2017" },
            { 15, "2019" }
        };

        private async Task TenantReminderCheck(Guid tenantId)
        {
            // Any exception from the lookup, the queries or the email building is logged with its
            // message only and ends this tenant's check without saving the timestamp.
            try
            {
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                    using var db = await dbLocator.LocateDatabase(tenantId);

                    // Process email reminders
                    Customer customer;
                    // The first customer row returned holds the notification settings for the
                    // whole tenant; with no row, nothing happens.
                    if ((customer = await db.Customers.FirstOrDefaultAsync()) is not null)
                    {
                        if (!customer.NotifyDealerOfDatabaseSize && !customer.NotifySystemAdminOfDatabaseSize)
                            return;

                        // force skips the cache so the threshold sees the current size, and the
                        // result also refreshes the cache.
                        var info = await GetDatabaseInfo(tenantId, true);

                        // Ignore if hosted or not at threshold or not enough time passed since last check
                        if (!info.Express || info.Percent < customer.DatabaseNotifyPercent)
                            return;

                        _log.LogDebug("Tenant {0} database {1}% full and should be considered for warning notification", tenantId, info.Percent);

                        // Skips while the last warning is newer than DatabaseNotifyFrequency
                        // hours; with a frequency of 24 and a warning sent 10 hours ago this
                        // returns, and after 24 hours it sends again.
                        if (customer.LastDatabaseNotify > _timeProvider.UtcNow() - TimeSpan.FromHours(customer.DatabaseNotifyFrequency))
                            return;

                        // The customer flag is part of the filter, so when admin notification is
                        // off the list is empty and only the dealer can be emailed.
                        var admins = await db.Administrators.FilterSoftDeleted()
                            .Where(e => e.EmailAddress != null && customer.NotifySystemAdminOfDatabaseSize && e.SystemAdmin).ToListAsync();

                        foreach (var admin in admins)
                        {
                            SendEmail(customer, admin.EmailAddress, BuildEmail(customer, info, admin.Name));
                            _log.LogInformation("Notified tenant {0} system admin {1} of database size", tenantId, admin.Name);
                        }

                        if (customer.NotifyDealerOfDatabaseSize && !String.IsNullOrEmpty(customer.DealerEmail))
                        {
                            SendEmail(customer, customer.DealerEmail, BuildEmail(customer, info, customer.DealerName));
                            _log.LogInformation("Notified dealer of tenant {0} database size", tenantId);
                        }

                        // SendEmail swallows its own failures, so this timestamp is saved after
                        // every attempt and starts the next frequency window whether or not mail
                        // went out.
                        customer.LastDatabaseNotify = _timeProvider.UtcNow();
                        await db.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex) { _log.LogError("Failed to perform database size check for {0}: {1}", tenantId, ex.Message); }
        }

        /// <summary>
        /// Sends one HTML message synchronously through the customer's configured client, with the
        /// reply address as sender; an invalid address or a send error is logged and not rethrown.
        /// </summary>
        private void SendEmail(Customer customer, string to, string message)
        {
            try
            {
                _log.LogDebug("Attempting to send database warning email to {0}", to);

                var client = customer.EmailConfiguration.GetClient();

                var mail = new MailMessage
                {
                    From = new MailAddress(customer.EmailConfiguration.ReplyAddress),
                    Subject = String.Format(Emails.DatabaseSize_Subject, Vendor.ProductName),
                    IsBodyHtml = true,
                    Body = message
                };

                mail.To.Add(to);

                client.Send(mail);

                _log.LogDebug("Sent database warning email successfully to {0}", to);
            }
            catch (Exception ex) { _log.LogError(ex, "Failed to send database warning email to " + to); }
        }

        private string BuildEmail(Customer customer, DatabaseInformation info, string receipent)
        {
            // The body is built in two passes: interpolation inserts the resource texts and turns
            // {{4}} into a literal {4}, which String.Format then fills with the local current
            // time. Any {n} in the inserted texts is filled from the arguments in order: 0 product
            // name, 1 percent, 2 recipient, or Generic.Unavailable when null, 3 customer, 4 time,
            // 5 product, 6 edition, 7 limit, 8 frequency, 9 threshold. A stray brace in those
            // texts makes String.Format throw.
            return String.Format(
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
                Vendor.ProductName,
                info.Percent,
                receipent ?? Generic.Unavailable,
                customer.Name,
                _timeProvider.Now(),
                info.Product,
                info.Edition,
                info.SizeLimit,
                customer.DatabaseNotifyFrequency,
                customer.DatabaseNotifyPercent);
        }
    }
}
