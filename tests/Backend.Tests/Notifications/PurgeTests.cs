using Backend.Tests.WebServer;
using System.Text;
using Backend.Tests.Status;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;

namespace Backend.Tests.Notifications;

// The web server's notification purger (011, started by 066): its retention purge removes the
// notifications whose rule's retention period has run out and keeps the others; the purge by date
// of /api/Database/Notifications removes those stored before its cutoff.
public class PurgeTests
{
    // The handle the task manager hands the purge when the tenant's schedule comes round.
    sealed class ScheduledPurge : ITaskManagerHandle
    {
        /// <summary>
        /// Both times are now, so the handle describes a purge that is due and running at the
        /// moment PerformRetentionPurge is called with it.
        /// </summary>
        public DateTime ScheduledOn => DateTime.UtcNow;
        public DateTime WillExecuteOn => DateTime.UtcNow;
        public string Id => $"{Guid.Empty}::Purge";
        public TaskType TaskType => TaskType.System;
        public ExecutionStatus Status => ExecutionStatus.Executing;
        public DayOfWeekMultiSelection DaysOfWeek => default;
    }

    /// <summary>
    /// Polls the tenant's stored notifications every 200 ms and returns their UTC times once
    /// exactly count of them exist. Otherwise it returns after the 301st read, about a minute, with
    /// whatever rows are there, so the caller's assertion reports the rows actually found.
    /// </summary>
    static async Task<List<DateTime>> StoredAsync(IServiceProvider services, int count)
    {
        for (var i = 0; ; i++, await Task.Delay(200))
        {
            // Each round locates its own context and disposes it at the end of that round.
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var stored = await db!.StoredNotifications.Select(e => e.UtcTime).ToListAsync();
            if (stored.Count == count || i == 300) return stored;
        }
    }

    [Fact]
    public async Task The_retention_purge_removes_notifications_past_their_rules_retention()
    {
        using var server = new TestWebServer();
        var services = server.Services;
        int partitionId;
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
            var partition = new Partition("Main") { Customer = customer };
            db!.AddRange(customer, partition);
            await db.SaveChangesAsync();
            partitionId = partition.Id;
            // RetentionPeriod is 2, against notifications three days and one day old. Only the
            // older one is past it, which shows that the period is counted in days.
            db.Add(new NotificationRule
            {
                CustomerId = customer.Id, PartitionId = partition.Id, DestinationSinkId = "Database", Accept = true, RetentionPeriod = 2,
                Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
            });
            await db.SaveChangesAsync();
        }
        // Loads the just-saved rule into the rule manager so the processor can match the door
        // notifications against it.
        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());

        var recent = DateTime.UtcNow.AddDays(-1);
        // The state value is sent in lower case as forced_open; the rule's FORCED_OPEN still
        // matches it.
        foreach (var utc in new[] { DateTime.UtcNow.AddDays(-3), recent })
            await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty,
                new CreateNotificationContext(1, partitionId, utc, utc.ToLocalTime(), StateIds.DOOR_CONTACT_STATE).WithStateVal("forced_open").Finalize());
        // Both rows must exist before the purge; otherwise the single survivor below would prove
        // nothing.
        Assert.Equal(2, (await StoredAsync(services, 2)).Count);

        // The purge is called directly. Its deletions are then awaited by polling rather than
        // assumed to be finished.
        services.GetRequiredService<NotificationPurger>().PerformRetentionPurge(new ScheduledPurge());

        var kept = Assert.Single(await StoredAsync(services, 1));
        // The survivor must be the one-day-old notification. The 1 ms tolerance absorbs the
        // database keeping times in microseconds rather than in the 100 ns ticks of DateTime.
        Assert.Equal(recent, kept, TimeSpan.FromMilliseconds(1));
    }

    [Fact]
    public async Task The_purge_by_date_removes_the_stored_door_forced_notification()
    {
        // The signed-in server supplies the session cookie that the database API request below
        // carries.
        await using var web = new SignedInWebServer();
        var services = web.Factory.Services;
        int partitionId;
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var customer = SignedInWebServer.InTrial(services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" });
            var partition = new Partition("Main") { Customer = customer };
            db!.AddRange(customer, partition, new Administrator("Ann", "Lee", "ann", "ann@example.com", true) { Customer = customer });
            await db.SaveChangesAsync();
            // partition.Id is read after the save has given it a value.
            partitionId = partition.Id;
            db.Add(new NotificationRule
            {
                CustomerId = customer.Id, PartitionId = partition.Id, DestinationSinkId = "Database", Accept = true,
                Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
            });
            await db.SaveChangesAsync();
        }
        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());
        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty,
            new CreateNotificationContext(1, partitionId, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE).WithStateVal("forced_open").Finalize());
        Assert.Single(await StoredAsync(services, 1));

        using var client = web.Factory.CreateClient();
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        // AgeInDays 0 puts the cutoff at the present, so the notification stored moments earlier
        // falls before it.
        var purge = await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/Database/Notifications")
            { Content = new StringContent("{\"AgeInDays\":0}", Encoding.UTF8, "application/json") });

        // The response body is compared as exact JSON text; whether the row is gone is checked in
        // the table next.
        Assert.Equal("{\"responseStatus\":null,\"records\":0}", await purge.Content.ReadAsStringAsync());
        Assert.Empty(await StoredAsync(services, 0));
    }
}
