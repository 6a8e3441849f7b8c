/*
 * Purges notifications from tenant databases, optionally archiving each one as a CSV line first.
 * StartAsync schedules a recurring retention task for every enabled tenant whose customer record
 * has purging on, and seeds a per-tenant notification count. OnNotification raises that count and
 * starts a limit purge once it exceeds the customer's limit. The date, retention and limit entry
 * points each choose notification ids through IDatabaseOperations and pass them to
 * PurgeNotifications, which deletes them in transactional batches of 5,000 and lowers the count. A
 * lock-guarded list of busy tenants rejects a second purge for a tenant while one is running, so
 * each entry point pairs StartTenantPurge with FinishTenantPurge.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using ProtectorNet.Notifications.MessageGenerator;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;
using Path = System.IO.Path;

namespace ProtectorNet.Notifications.Helpers;

public class NotificationPurger
{
    private readonly ProtectorNet.CommonActors.IMultiTenantConfigurationManager _mtfConfig;
    private readonly ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator _tenantDatabaseLocator;
    private readonly ProtectorNet.Database.SQL.IDatabaseOperations _databaseOperations;
    private readonly ProtectorNet.TaskManager.ITaskManager _taskManager;
    private readonly ProtectorNet.CacheTools.ITenantCacheClient _tenantCacheClient;
    private readonly MessageGenerator _messageGenerator;
    private readonly ILogger<NotificationPurger> _logger;
    private readonly IPathLocator _pathLocator;
    /// <summary>
    /// Guards _activeTenants, because List&lt;Guid&gt; is not safe for concurrent use and purges
    /// start from scheduled callbacks and notification events.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Tenants that currently have a purge running. While a tenant is listed here, any further
    /// purge request for it returns without doing anything.
    /// </summary>
    private readonly List<Guid> _activeTenants = new ();
    /// <summary>
    /// Running notification total per tenant. It is seeded from the database, incremented by
    /// OnNotification and reduced by PurgeNotifications, so limit checks do not have to query the
    /// database on every notification.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, long> _notificationCount = new ();

    public NotificationPurger(
        IMultiTenantConfigurationManager mtfConfig,
        ITenantDatabaseLocator tenantDatabaseLocator,
        ProtectorNet.TaskManager.ITaskManager taskManager,
        IDatabaseOperations databaseOperations,
        ProtectorNet.CacheTools.ITenantCacheClient tenantCacheClient,
        ILogger<NotificationPurger> logger, 
        MessageGenerator messageGenerator,
        IPathLocator pathLocator)
    {
        _mtfConfig           = mtfConfig;
        _tenantDatabaseLocator = tenantDatabaseLocator;
        _taskManager           = taskManager;
        _databaseOperations = databaseOperations;
        _tenantCacheClient = tenantCacheClient;
        _logger = logger;
        _messageGenerator = messageGenerator;
        _pathLocator = pathLocator;
    }

    public async Task StartAsync()
    {
        // Tenants with no database or no customer row are skipped and get neither a schedule nor a
        // seeded count.
        var tenants = _mtfConfig.GetEnabledTenants();

        foreach (var tenant in tenants)
        {
            var db = await _tenantDatabaseLocator.LocateDatabase(tenant.Id);

            if (db == null) continue;

            var customer = await db.Customers.SingleOrDefaultAsync();

            if (customer == null) continue;
            
            if (customer.IsPurgeNotificationEnabled && customer.PurgeTime.HasValue)
            {
                // The task name "{tenantId}::Purge" is the key that PerformRetentionPurge parses
                // back into a tenant id and that CancelTenantSchedule cancels by. PurgeTime
                // supplies the hour and minute, and the task repeats at a one-day interval.
                var schedule = _taskManager.Schedule($"{tenant.Id}::Purge", 
                    TimeZoneInfo.Local, 
                    customer.PurgeDay!.Value, 
                    customer.PurgeTime.Value.Hour, 
                    customer.PurgeTime.Value.Minute,
                    TimeSpan.FromDays(1),
                    TaskType.System,
                    PerformRetentionPurge);
                
                _logger.LogInformation("Scheduling auto purge for tenant {0} at {1}", tenant.Id, schedule.WillExecuteOn);
            }
            
            // TryAdd leaves an existing entry in place, so a count already seeded by
            // OnNotification is not overwritten.
            _notificationCount.TryAdd(tenant.Id, await _databaseOperations.QueryNotificationCount(db.Database.GetDbConnection()));
        }
    }

    public async Task PerformDatePurge(Guid tenantId, DateTime cutoffDate)
    {
        // The check sits outside the try so that a rejected call never reaches the finally and
        // cannot release the slot held by the purge that is already running.
        if (!StartTenantPurge(tenantId))
            return;
        
        try
        {
            var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
            
            var customer = await GetCustomer(tenantId);
            
            if (db == null || customer == null)
                return;
            
            _logger.LogInformation("Starting purge of notifications older than {0} from {1}", cutoffDate, tenantId);
            
            // Selects the ids of notifications older than cutoffDate. This entry point ignores the
            // customer's schedule and limit settings.
            var notIds = await _databaseOperations.QueryNotificationsByAge(db.Database.GetDbConnection(), cutoffDate);

            await PurgeNotifications(tenantId, db, customer.StorePurgedNotifications, notIds);
        }
        finally
        {
            FinishTenantPurge(tenantId);
        }
    }
    
    /// <summary>
    /// Callback for the scheduled task. For a handle id of the form "&lt;guid&gt;::Purge", the part
    /// before "::" is the tenant id, and ids that do not parse are ignored.
    /// </summary>
    public async void PerformRetentionPurge(ProtectorNet.TaskManager.ITaskManagerHandle handle)
    {
        if (!Guid.TryParse(handle.Id.Split("::")[0], out var tenantId)) return;
        
        if (!StartTenantPurge(tenantId))
            return;

        var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
        
        var customer = await GetCustomer(tenantId);
        
        // QueryNotificationsByExpiresOn selects the ids, so retention here is decided by that
        // query rather than by a cutoff passed in.
        var notIds = await _databaseOperations.QueryNotificationsByExpiresOn(db.Database.GetDbConnection());
        
        _logger.LogInformation("Starting auto purge of {0} notifications from {1}", notIds.Count(), tenantId);

        await PurgeNotifications(tenantId, db, customer.StorePurgedNotifications, notIds);
        
        // Releases the tenant slot. It is reached only when every await above has completed.
        FinishTenantPurge(tenantId);
    }
    
    /// <summary>
    /// Called fire-and-forget from OnNotification. Because the method is async void, the catch logs
    /// failures here instead of letting them escape to the caller.
    /// </summary>
    public async void PerformLimitPurge(Guid tenantId, long batchSize)
    {
        if (!StartTenantPurge(tenantId))
            return;
        
        try
        {
            var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
            
            var customer = await GetCustomer(tenantId);
            
            if (db == null || customer == null)
                return;
            
            _logger.LogInformation("Starting limit purge of {0} notifications from {1}", batchSize, tenantId);
           
            // batchSize comes from the customer's NotificationPurgeBatch and is passed to
            // QueryNotificationsByCutoff to choose how many ids to select.
            var notIds = await _databaseOperations.QueryNotificationsByCutoff(db.Database.GetDbConnection(), batchSize);

            await PurgeNotifications(tenantId, db, customer.StorePurgedNotifications, notIds);
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to perform limit purge: " + e.Message);
        }
        finally
        {
            FinishTenantPurge(tenantId);
        }
    }

    /// <summary>
    /// Runs for each new notification. A tenant not seeded by StartAsync gets its count loaded from
    /// the database here on first use.
    /// </summary>
    public async void OnNotification(Guid tenantId)
    {
        var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
        
        if (db is null) return;
        
        if (!_notificationCount.ContainsKey(tenantId))
            _notificationCount.TryAdd(tenantId, await _databaseOperations.QueryNotificationCount(db.Database.GetDbConnection()));
        
        if (!_notificationCount.TryGetValue(tenantId, out var count)) return;
        
        // The increment is applied atomically, and count holds the value just before it.
        count = _notificationCount.AddOrUpdate(tenantId, 1, (_, c) => c + 1) - 1;
        
        // The customer is usually served from the ten-minute cache in GetCustomer, so
        // per-notification calls rarely hit the database.
        var customer = await GetCustomer(tenantId);
        
        if (customer is null) return;

        // count is the value before the increment. With a limit of 1000, a count of 1000 becomes
        // 1001, which exceeds the limit and starts a purge. A count of 999 becomes 1000 and does
        // not. A limit of 0 turns the check off.
        if (count + 1 > customer.NotificationLimit && customer.NotificationLimit != 0)
            PerformLimitPurge(tenantId, customer.NotificationPurgeBatch);
    }

    public void UpdateTenantSchedule(Guid tenantId, ProtectorNet.CommonActors.DayOfWeekMultiSelection days, DateTime startTime)
    {
        // Uses the same task name and callback as StartAsync, so the callback's id parsing and
        // CancelTenantSchedule both apply to schedules set here.
        _taskManager.Schedule($"{tenantId}::Purge",
            TimeZoneInfo.Local,
            days,
            startTime.Hour,
            startTime.Minute,
            TimeSpan.FromDays(1),
            TaskType.System,
            PerformRetentionPurge);
    }
    
    public void CancelTenantSchedule(Guid tenantId)
    {
        _taskManager.Cancel($"{tenantId}::Purge");
    }

    /// <summary>
    /// Checks the tenant cache under the key "Customer" first. On a miss it reads the single
    /// customer row and caches the result for ten minutes. It returns null when the tenant has no
    /// database.
    /// </summary>
    private async Task<Customer> GetCustomer(Guid tenantId)
    {
        var customer = _tenantCacheClient.Get<Customer>(tenantId, "Customer");
            
        if (customer != null) return customer;
            
        var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
            
        if (db == null) return null;
            
        // SingleOrDefaultAsync returns null when the table is empty and throws when it has more
        // than one row.
        customer = await db.Customers.SingleOrDefaultAsync();
            
        _tenantCacheClient.Set(tenantId, "Customer", customer, DateTime.UtcNow.AddMinutes(10));

        return customer;
    }
    
    /// <summary>
    /// Returns true only to the caller that adds the tenant. Every later caller gets false until
    /// FinishTenantPurge removes the tenant.
    /// </summary>
    private bool StartTenantPurge(Guid tenantId)
    {
        lock (_lock)
        {
            if (_activeTenants.Contains(tenantId))
                return false;
            
            _activeTenants.Add(tenantId);
            
            _logger.LogInformation("Starting purge for tenant {0}", tenantId);
            
            return true;
        }
    }
    
    /// <summary>
    /// Removing a tenant that is not listed does nothing, so a repeated finish call has no effect.
    /// </summary>
    private void FinishTenantPurge(Guid tenantId)
    {
        lock (_lock)
        {
            if (!_activeTenants.Contains(tenantId))
                return;
                
            _activeTenants.Remove(tenantId);
        }
    }

    private async Task PurgeNotifications(Guid tenantId, MainDatabaseContext db, bool store, IEnumerable<long> notificationIds)
    {
        StreamWriter? stream = null;
        FileStream? file = null;
        
        try
        {
            // A timeout of 0 means no command timeout, because deletes over large batches can run
            // long.
            db.Database.SetCommandTimeout(0);
                
            if (store)
            {
                // Archives go into an "archive" folder under the web server path, which is created
                // on first use.
                var archiveDir = Path.Combine(_pathLocator.WebServerPath, "archive");
                    
                if (!Directory.Exists(archiveDir))
                    Directory.CreateDirectory(archiveDir);
                    
                // The file name has minute resolution and includes the tenant id. A later purge of
                // the same tenant in the same minute appends to the existing file.
                file = File.Open(Path.Combine(archiveDir, DateTime.Now.ToString("yyyy-MM-dd HH-mm") + " " + tenantId + ".csv"), FileMode.Append);
                
                // The writer wraps the file handle. Both are closed after the loop and disposed
                // again in the finally, so they are released even when a batch fails.
                stream = new StreamWriter(file);
            }
            
            // PurgeContext keeps the start time and the processed count that Percent and
            // EstimatedCompletion are based on.
            var context = new PurgeContext{StartedOn = DateTime.UtcNow, NotificationIds = notificationIds, Processed = 0};
            
            // Batches are 5,000 ids. With 12,000 ids, n takes the values 0, 5000 and 10000, giving
            // batches of 5,000, 5,000 and 2,000.
            for (var n = 0; n < notificationIds.Count(); n += 5_000)
            {
                context.Processed = n;
                
                // Skip and Take are deferred, so each query and log call that uses deleteIds
                // enumerates notificationIds again.
                var deleteIds = notificationIds.Skip(n).Take(5_000);

                // The first batch logs no estimate, because nothing has been processed yet to base
                // one on.
                if (n > 0)
                    _logger.LogInformation("Purging {0}-{1}/{2} notifications, {3}% Est Complete: {4}", n, n + deleteIds.Count(), notificationIds.Count(), context.Percent, context.EstimatedCompletion.ToLocalTime());
                else
                    _logger.LogInformation("Purging {0}-{1}/{2} notifications", n, n + deleteIds.Count(), notificationIds.Count());

                if (store)
                {
                    // Loads each notification with its related entities so the message generator
                    // and the CSV line have partition, device and site data without further
                    // queries.
                    var nots = await db.StoredNotifications
                        .Include(a => a.Partition)
                        .Include(a => a.CameraNotificationAssociation)
                        .Include(a => a.PanelNotification)
                        .Include(a => a.PanelNotification.Panel)
                        .Include(a => a.PanelNotification.Panel.Site)
                        .Include(a => a.UserNotification)
                        .Include(a => a.ReaderNotification)
                        .Include(a => a.ReaderNotification.Reader)
                        .Include(a => a.DoorNotification)
                        .Include(a => a.DoorNotification.Door)
                        .Include(a => a.CardNotification)
                        .Include(a => a.CardNotification.Card)
                        .Include(a => a.ElevatorNotification)
                        .Include(a => a.ElevatorNotification.Elevator)
                        .Include(a => a.FloorNotification)
                        .Include(a => a.FloorNotification.Floor)
                        .Include(a => a.InputNotification)
                        .Include(a => a.InputNotification.Input)
                        .Include(a => a.OutputNotification)
                        .Include(a => a.OutputNotification.Output)
                        .Include(a => a.MessageNotification)
                        .Include(a => a.ActionPlanNotification)
                        .Include(a => a.AreaNotification)
                        .Where(e => deleteIds.Contains(e.Id))
                        .ToListAsync();
                
                    foreach (var not in nots)
                    {
                        var msg = await _messageGenerator.ConvertToOld(tenantId, not);
                        // Writes the columns local time, partition name, state type, state value
                        // and message. The message is quoted, with embedded quotes doubled, so the
                        // text He said "hi" is written as "He said ""hi""".
                        stream!.WriteLine($"{not.LocalTime},{not.Partition?.Name},{not.StateType},{not.StateVal},\"{msg.Message?.Replace("\"", "\"\"")}\"");
                    }
                }
                
                // Each batch's deletes run in one transaction, so a failure rolls back that batch
                // only. Batches committed earlier stay deleted.
                using (var transaction = db.Database.BeginTransaction())
                {
                    // Rows that refer to a notification are deleted before the StoredNotifications
                    // rows they point at, so no reference to a removed notification remains when
                    // the parent is deleted.
                    await db.ActionPlanNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.AlertAcknowledgements.Where(e => deleteIds.Contains(e.AlertNotificationId))
                        .DeleteAsync();
                    
                    await db.AlertRequirements.Where(e => deleteIds.Contains(e.AlertNotificationId))
                        .DeleteAsync();
                    
                    await db.AlertNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();

                    await db.AreaNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.CameraNotificationAssociations.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.CardNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.DoorNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.ElevatorNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.FloorNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.InputNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.MessageNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.OutputNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.PanelNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.ReaderNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.UserNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.AlarmPartitionNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.AlarmZoneNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    await db.AlarmPanelNotifications.Where(e => deleteIds.Contains(e.NotificationId))
                        .DeleteAsync();
                    
                    // The notification rows themselves are deleted last, after every dependent
                    // table has been cleared.
                    await db.StoredNotifications.Where(e => deleteIds.Contains(e.Id))
                        .DeleteAsync();
                    
                    await db.SaveChangesAsync();

                    transaction.Commit();
                }
            }
                
            var purged = notificationIds.Count();
            // Compare-and-swap loop that subtracts the purged total. If another thread changes the
            // count between the read and the update, TryUpdate fails and the loop retries. The
            // loop ends when the tenant has no entry.
            while (_notificationCount.TryGetValue(tenantId, out var current) && !_notificationCount.TryUpdate(tenantId, current - purged, current)) { }
            
            if (store)
            {
                // Flushing before closing writes any buffered CSV lines to the file.
                stream.Flush();
                stream.Close();
                file.Close();
                file.Dispose();
            }
            
            _logger.LogInformation("Completed purged of {0} notifications in {1} seconds for tenant {2}", notificationIds.Count(), (DateTime.UtcNow - context.StartedOn).TotalSeconds, tenantId);
        }
        catch (Exception e)
        {
            // Errors are logged and not rethrown, so callers continue and release their tenant
            // slot as if the purge had finished.
            _logger.LogError("Failed to perform notification purge: " + e.Message);
        }
        finally
        {
            // Disposes the writer and the file on every path, including when opening the archive
            // or a batch threw.
            stream?.Dispose();
            file?.Dispose();
        }
    }
}
