using Backend.Tests.WebServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using Xunit;

namespace Backend.Tests.DoorControllers;

// The web server's panel change tracker (004) keeps, per tenant and partition, whether the panels'
// tables are out of date; clearing writes PendingChanges = false back to the partition's row.
// The web server makes the status tracker, whose metadata cache loads once per process.
[Collection("Status metadata")]
public class PanelChangeTrackerTests
{
    [Fact]
    public async Task A_marked_partition_has_changes_pending_until_cleared_and_clearing_saves_the_flag()
    {
        using var server = new TestWebServer();
        var locator = server.Services.GetRequiredService<ITenantDatabaseLocator>();
        var partition = new Partition("Main") { PendingChanges = true };
        using (var db = await locator.LocateDatabase(Guid.Empty))
        {
            var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
            db!.Customers.Add(customer);
            await db.SaveChangesAsync();
            partition.CustomerId = customer.Id;
            db.Partitions.Add(partition);
            await db.SaveChangesAsync();
        }

        var tracker = server.Services.GetRequiredService<IPanelChangeTracker>();
        Assert.False(await tracker.ChangesPending(Guid.Empty, partition.Id));
        await tracker.MarkAsChanged(Guid.Empty, partition);
        Assert.True(await tracker.ChangesPending(Guid.Empty, partition.Id));

        await tracker.ClearChanges(Guid.Empty, partition.CustomerId, partition.Id);
        Assert.False(await tracker.ChangesPending(Guid.Empty, partition.Id));
        using var after = await locator.LocateDatabase(Guid.Empty);
        Assert.False((await after!.Partitions.SingleAsync(p => p.Id == partition.Id)).PendingChanges);
    }
}
