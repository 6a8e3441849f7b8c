/*
 * A health action that sends a web-push notification to system administrators about a tenant's
 * issue, carrying the issue's localized message and last-change time. It opens the tenant database
 * through the locator and reads that database's single customer row. It then finds administrators
 * with an enabled push subscription and queues one send per administrator. Execute returns false
 * on every path.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebPush;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Actions;

public class WebpushSysadminsAction : IHealthAction
{
    private readonly ILogger<EmailDealerAction> _logger;
    private readonly ITenantDatabaseLocator _databaseLocator;
    private readonly IWebPushMessageQueue _webPushMessageQueue;

    public HealthActionFlags Type => HealthActionFlags.WebpushSysAdmins;
    /// <summary>
    /// If true, the action doesn't need to be set and the health service will notify the sysadmin about an issue that was found
    /// </summary>
    public bool Notify => true;

    public WebpushSysadminsAction(ILogger<EmailDealerAction> logger, IWebPushMessageQueue webPushMessageQueue, ITenantDatabaseLocator databaseLocator)
    {
        _logger = logger;

        _webPushMessageQueue = webPushMessageQueue;
        _databaseLocator = databaseLocator;
    }

    public async Task<bool> Execute(IHealthIssue issue, IHealthSettings settings, HealthStatus newStatus, string value)
    {
        // The tenant database is disposed when Execute returns, and a null result ends the action
        // before any query.
        using var db = await _databaseLocator.LocateDatabase(issue.TenantId);

        if (db == null)
            return false;

        // SingleOrDefaultAsync allows at most one customer row: zero rows stop the action and more
        // than one throws.
        var customer = await db.Customers.SingleOrDefaultAsync();

        if (customer == null)
            return false;

        // Distinct merges an administrator with several enabled subscriptions into one entry, so
        // SendAdmin is called once per administrator.
        var admins = await db.PushSubscriptions
            .FilterSoftDeleted()
            .Where(e => e.Disabled == false && e.Administrator.DeletedOn == null && e.Administrator.SystemAdmin)
            .Select(e => e.Administrator)
            .Distinct()
            .ToListAsync();

        var notifications = new List<object>
        {
            new HealthNotification
            {
                Message = issue.GetLocalizedMessage(),
                OccuredOnLocal = issue.LastChange!.Value
            }
        };
        
        // Sends run one after another, each awaited before the next starts.
        foreach (var admin in admins)
        {
            await _webPushMessageQueue.SendAdmin(issue.TenantId, customer.Id, admin.Id, "Notification", notifications);
        }

        return false;
    }
}

public class HealthNotification
{
    public DateTime OccuredOnLocal { get; set; }
    public string Message { get; set; }
}
