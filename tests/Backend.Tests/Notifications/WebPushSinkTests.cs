using Backend.Tests.WebServer;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Stubs.WebPushStandIn;

namespace Backend.Tests.Notifications;

// The web push sink (067): a door-forced notification routed by an administrator's "webpush" rule is
// sent, signed with the customer's VAPID keys and encrypted for his browser's subscription, to the
// push service that subscription names (the stand-in on 127.0.0.1), with MessageGenerator's text.
public class WebPushSinkTests
{
    [Fact]
    public async Task A_door_forced_notification_routed_to_web_push_reaches_the_subscribed_browser()
    {
        using var push = new StandInPushService(0);
        // The endpoint, p256dh key and auth secret are the browser side of a Web Push
        // subscription; the sink needs the last two to encrypt for it.
        var (endpoint, p256dh, auth) = push.Subscribe();
        using var server = new TestWebServer();
        var services = server.Services;
        int partitionId;
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            // Made as the first run makes it, with its VAPID keys.
            var customer = new Customer("Northwind", "", [1], [2], [3]) { ServerAddress = "127.0.0.1", DealerEmail = "dealer@example.com" };
            var partition = new Partition("Main") { Customer = customer };
            var ann = new Administrator("Ann", "Lee", "ann", "ann@example.com", false) { Customer = customer, Language = "en-US" };
            db!.AddRange(customer, partition, ann);
            await db.SaveChangesAsync();
            // partition.Id is read after the save has given it a value.
            partitionId = partition.Id;
            // Added after the first save has given the administrator an Id. The subscription
            // refers to it by AdministratorId and the rule by OwnerId, as a string.
            db.AddRange(
                new AdministratorPushSubscription { AdministratorId = ann.Id, Device = "Laptop", CreatedOn = DateTime.UtcNow, Endpoint = endpoint, PublicKey = p256dh, Auth = auth },
                new NotificationRule
                {
                    CustomerId = customer.Id, PartitionId = partition.Id, OwnerId = ann.Id.ToString(), DestinationSinkId = "webpush",
                    Accept = true, Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
                });
            await db.SaveChangesAsync();
        }
        // Loaded explicitly because the rule was saved after the server started.
        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());

        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty,
            new CreateNotificationContext(1, partitionId, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE).WithStateVal("forced_open").Finalize());

        IReadOnlyCollection<string> received = [];
        // Up to 300 reads, 200 ms apart, until the endpoint has received anything.
        for (var i = 0; i < 300 && received.Count == 0; i++, await Task.Delay(200))
            received = push.Received(endpoint);
        var message = Assert.Single(received);
        Assert.Contains("\"MessageType\":\"Notification\"", message);
        Assert.Contains("Door forced open.", message);
    }
}
