/*
 * Serves each tenant's outgoing mail settings from memory, and reads them from that tenant's
 * database when there is no entry or the entry has expired. A lookup opens a service scope and
 * locates the tenant database. It maps the first customer's email configuration into an
 * EmailConfig, decodes the password and adds the global debug and certificate options. It then
 * caches the result with an expiry time. ClearCache drops both the settings and the expiry, so the
 * next call rereads the database.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.EmailConfig.Deployed
{
    public class DeployedEmailConfigManager : IEmailConfigManager
    {
        private const int CACHE_EXPIRY_IN_SECONDS = 120;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly ConcurrentDictionary<Guid, DateTime> cacheExpiry;
        private readonly ConcurrentDictionary<Guid, EmailConfig> emailSettings;

        private readonly EmailOptions _emailOptions;

        public DeployedEmailConfigManager(IServiceScopeFactory serviceScopeFactory, ITimeProvider timeProvider, EmailOptions emailOptions)
        {
            _timeProvider = timeProvider;
            _serviceScopeFactory = serviceScopeFactory;

            _emailOptions = emailOptions;

            emailSettings = new ConcurrentDictionary<Guid, EmailConfig>();
            cacheExpiry = new ConcurrentDictionary<Guid, DateTime>();
        }

        public async Task<EmailConfig> GetEmailConfiguration(Guid tenantId, int customerId)
        {
            // An entry is fresh only while its expiry is strictly later than now. For example, an
            // entry written at t=0s expires at t=120s, so a call at t=119s hits the cache and one
            // at t=120s reloads.
            if (cacheExpiry.TryGetValue(tenantId, out var expiry) && expiry > _timeProvider.UtcNow()
                && emailSettings.TryGetValue(tenantId, out var cached))
                return cached;

            // The scope and the locator resolved from it are disposed when the lookup ends.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using (var db =
                       await dbLocator.LocateDatabase(tenantId))
                {

                    // Takes the first customer in the tenant database and loads its email
                    // configuration in the same query.
                    var customer = await db.Customers
                        .Include(e => e.EmailConfiguration)
                        .FirstOrDefaultAsync();
                    // A null result is not cached, so every later call queries the database again.
                    if (customer == null || customer.EmailConfiguration == null)
                        return null;

                    // The stored password is Base64 of UTF-8 bytes. A null or empty value becomes
                    // an empty string without being decoded.
                    var emailConfig = new EmailConfig()
                    {
                        HostAddress = customer.EmailConfiguration.HostAddress,
                        Password = !string.IsNullOrEmpty(customer.EmailConfiguration.Password)
                            ? Encoding.UTF8.GetString(Convert.FromBase64String(customer.EmailConfiguration.Password))
                            : string.Empty,
                        ReplyAddress = customer.EmailConfiguration.ReplyAddress,
                        Username = customer.EmailConfiguration.Username,
                        EnableSSL = customer.EmailConfiguration.EnableSSL,
                        HostPort = customer.EmailConfiguration.HostPort,
                        DebugMode = _emailOptions.DebugLog,
                        IgnoreSSLValidation = _emailOptions.IgnoreSSLValidation
                    };

                    emailSettings[tenantId] = emailConfig;
                    cacheExpiry[tenantId] = _timeProvider.UtcNow().AddSeconds(CACHE_EXPIRY_IN_SECONDS);

                    return emailConfig;
                }
            }
        }

        /// <summary>
        /// Removing a tenant that has no entry does nothing.
        /// </summary>
        public void ClearCache(Guid tenantId)
        {
            cacheExpiry.TryRemove(tenantId, out _);
            emailSettings.TryRemove(tenantId, out _);
        }
    }
}
