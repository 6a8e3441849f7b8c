/*
 * Serves each tenant's email settings from that tenant's database, keeping a copy in memory for
 * 120 seconds. A cache hit needs both an unexpired expiry entry and a stored config. On a miss,
 * the database is read, the stored password is decoded from Base64 as UTF-8, and both dictionaries
 * are refreshed. ClearCache drops a tenant's entries so that the next call reloads them.
 */
using System.Collections.Concurrent;
using System.Text;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.EmailConfig.Deployed;

public class DeployedEmailConfigManager : IEmailConfigManager
{
    private const int CACHE_EXPIRY_IN_SECONDS = 120;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Holds the UTC moment after which a tenant's cached config is stale; it shares its tenant key
    /// with emailSettings.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> cacheExpiry;
    private readonly ConcurrentDictionary<Guid, EmailConfig> emailSettings;

    public DeployedEmailConfigManager(IServiceScopeFactory serviceScopeFactory,
        ITimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
        _serviceScopeFactory = serviceScopeFactory;
        emailSettings = new ConcurrentDictionary<Guid, EmailConfig>();
        cacheExpiry = new ConcurrentDictionary<Guid, DateTime>();
    }

    public async Task<EmailConfig?> GetEmailConfiguration(Guid tenantId, int customerId)
    {
        // A tenant missing from either dictionary, or whose expiry is at or before now, falls
        // through to a database read.
        if (cacheExpiry.TryGetValue(tenantId, out var expiry) && expiry > _timeProvider.UtcNow() && emailSettings.TryGetValue(tenantId, out var cached)) return cached;
        // A new scope on each miss lets this singleton resolve the tenant database locator.
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        await using var db = await dbLocator.LocateDatabase(tenantId);
        var customer = await db.Customers.Include(e => e.EmailConfiguration).FirstOrDefaultAsync();
        // Null results are not cached, so such tenants hit the database on every call.
        if (customer == null || customer.EmailConfiguration == null)
            return null;
        var emailConfig = new EmailConfig
        {
            HostAddress = customer.EmailConfiguration.HostAddress,
            Password = !string.IsNullOrEmpty(customer.EmailConfiguration.Password) ? Encoding.UTF8.GetString(Convert.FromBase64String(customer.EmailConfiguration.Password)) : string.Empty,
            ReplyAddress = customer.EmailConfiguration.ReplyAddress,
            Username = customer.EmailConfiguration.Username,
            EnableSSL = customer.EmailConfiguration.EnableSSL,
            HostPort = customer.EmailConfiguration.HostPort
        };
        // The config is stored before its expiry, so a reader that sees the new expiry also finds
        // the config; a load at time T is served until T plus 120 seconds.
        emailSettings[tenantId] = emailConfig;
        cacheExpiry[tenantId] = _timeProvider.UtcNow().AddSeconds(CACHE_EXPIRY_IN_SECONDS);
        return emailConfig;
    }

    public void ClearCache(Guid tenantId)
    {
        cacheExpiry.TryRemove(tenantId, out _);
        emailSettings.TryRemove(tenantId, out _);
    }
}
