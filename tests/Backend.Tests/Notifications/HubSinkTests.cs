/*
 * Seeds a customer, a partition and an administrator, and fills the privilege cache for the
 * signed-in administrator. It posts two notification rules and an alert rule through the API. A
 * SignalR client connects over long polling through the in-memory server, signed in with the same
 * cookie, with handlers that complete one task per message name. Then a door-forced notification
 * is processed and both pushes are awaited.
 */
using System.Text;
using Backend.Tests.Status;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;

namespace Backend.Tests.Notifications;

// The SignalR sink (018): a door-forced notification routed by the administrator's rule to
// "signalr" reaches his browser on /rt/notificationHub, and an alert rule naming him sends it
// there as an alert once the database sink has stored it.
[Collection("Status metadata")]
public class HubSinkTests
{
    [Fact]
    public async Task A_door_forced_notification_is_pushed_on_the_hub_as_notification_and_alert()
    {
        await using var web = new SignedInWebServer();
        var factory = web.Factory;
        int partitionId;
        using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var customer = SignedInWebServer.InTrial(factory.Services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" });
            var partition = new Partition("Main") { Customer = customer };
            var admin = new Administrator("Ann", "Lee", "ann", "ann@example.com", true) { Customer = customer, Language = "en-US" };
            db!.AddRange(customer, partition, admin);
            await db.SaveChangesAsync();
            partitionId = partition.Id;
        }
        // As his sign-in does (BuildAdminSession), so that his hub session sees the partitions.
        factory.Services.GetRequiredService<IPrivilegeCache>().AddOrUpdatePrivileges(Guid.Empty, 1, true, [], []);
        // This client carries the sign-in cookie for the rule posts below.
        using var client = factory.CreateClient();
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        // EnsureSuccessStatusCode throws, so a refused rule fails the test here.
        async Task Post(string route, string json) =>
            (await client.PostAsync(route, new StringContent(json, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        // The hub rule is owned by administrator "1", sent as a JSON string; the database rule has
        // a null owner.
        foreach (var (sink, owner) in new[] { ("signalr", "\"1\""), ("database", "null") })
            await Post("/api/NotificationRules", $"{{\"PartitionId\":{partitionId},\"DestinationSinkId\":\"{sink}\",\"OwnerId\":{owner},\"Accept\":true," +
                $"\"Expression\":\"STATE=FORCED_OPEN\",\"NotificationTypesCSV\":\"{StateIds.DOOR_CONTACT_STATE}\"}}");
        // The requirement names administrator 1 with the Acknowledge_Alert permission.
        await Post("/api/AlertRules", $"{{\"PartitionId\":{partitionId},\"NotificationTypesCSV\":\"{StateIds.DOOR_CONTACT_STATE}\",\"NotificationValuesCSV\":\"FORCED_OPEN\"," +
            "\"Message\":\"Check the back door\",\"Requirements\":[{\"AdministratorId\":1,\"Permission\":\"Acknowledge_Alert\"}]}");

        await using var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
            {
                // Long polling travels as ordinary HTTP requests, which the in-memory handler
                // below can carry.
                options.Transports = HttpTransportType.LongPolling;
                // Every hub request goes to the in-memory test server, not the network.
                options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                options.Headers["Cookie"] = web.Cookie;
            })
            .Build();
        // Continuations run asynchronously, so the awaiting test code does not run inside the
        // hub's callback.
        var notification = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        var alert = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult keeps the first message; later ones are ignored.
        hub.On<JsonElement>("notification", m => notification.TrySetResult(m));
        // The alert message has two arguments; only the first is checked.
        hub.On<JsonElement, JsonElement>("alert", (m, _) => alert.TrySetResult(m));
        // The connection is started before processing so neither push is missed.
        await hub.StartAsync();

        await factory.Services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty,
            new CreateNotificationContext(1, partitionId, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE).WithStateVal("forced_open").Finalize());

        // Each push is awaited for up to 60 seconds.
        var pushed = await notification.Task.WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal("Door forced open.", pushed.GetProperty("Message").GetString());
        var alerted = await alert.Task.WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal("Door forced open.", alerted.GetProperty("Message").GetString());
        // A nonzero Id shows the alert refers to a stored record.
        Assert.NotEqual(0, alerted.GetProperty("Id").GetInt64());
    }
}
