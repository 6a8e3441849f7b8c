/*
 * Tests the realtime hub at rt/notificationHub with a SignalR client that talks to the in-memory
 * test server. Each test builds the connection the same way: long polling, the test server's
 * handler in place of a network connection, and the sysadmin cookie on every request. The first
 * test subscribes to a tracked alarm panel's status id and waits for its Connection to change to
 * Online. The second joins with Init("status", 3) and waits for a lock status that the realtime
 * reporter sends with the same 3. The third checks how the hub answers joining and leaving the
 * keypad of a panel saved with its alarm bridge.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Controllers;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

namespace Backend.Tests.Status
{
    /// <summary>
    /// A browser joins the web server's realtime hub with its sign-in cookie, subscribes to a
    /// status id and is sent the change the status tracker records.
    /// </summary>
    [Collection("Status metadata")]
    public class NotificationHubTests
    {
        [Fact]
        public async Task SubscribedBrowserGetsAStatusChange()
        {
            // Disposing at the end of the test releases the web server once the hub connection,
            // declared later and so disposed first, has been closed.
            await using var web = new SignedInWebServer();
            var factory = web.Factory;
            var tracker = factory.Services.GetRequiredService<IStatusTracker>();
            var features = factory.Services.GetRequiredService<IDeviceFeatureCache>();
            // The id 5 matters only as the tracker key; the test reads panel.StatusId rather than
            // building the status id itself.
            var panel = (AlarmPanelStatusEntity)tracker.GetOrAdd(Guid.Empty, StatusEntityCategory.AlarmPanel, 5,
                _ => new AlarmPanelStatusEntity(Guid.Empty, 5, 1, "alarm-5", "RENBELIX", new LocalTimeProvider(), features));

            // The handlers must be registered and StartAsync awaited before any hub method is
            // invoked.
            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
                {
                    // Long polling uses only plain HTTP requests, which the in-memory handler on
                    // the next line can carry to the test server.
                    options.Transports = HttpTransportType.LongPolling;
                    // Each request goes straight into the test server in memory, so no port is
                    // opened.
                    options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                    // The cookie is sent with the negotiate request and with every poll, so the
                    // hub sees the sysadmin of tenant Guid.Empty.
                    options.Headers["Cookie"] = web.Cookie;
                })
                .Build();
            // RunContinuationsAsynchronously keeps the test's own code from running inline inside
            // TrySetResult on the hub's receive callback.
            var received = new TaskCompletionSource<Dictionary<string, string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The subscription may first be sent the entity's current state; the test waits for the change.
            hub.On<Dictionary<string, string>>("status", message =>
            {
                // TrySetResult keeps only the first message that passes this check; any later one
                // is ignored.
                if (message.GetValueOrDefault("Connection") != "Unknown")
                    received.TrySetResult(message);
            });
            // The status handler is registered before the connection starts, so no message that
            // arrives early is lost.
            await hub.StartAsync();

            // The hub answers the subscription with a Guid, which must not be Guid.Empty.
            var subscription = await hub.InvokeAsync<Guid>("SubscribeToStatusIds", new List<string> { panel.StatusId });
            Assert.NotEqual(Guid.Empty, subscription);
            // The change is made only after the subscription call has returned, so the tracker
            // records it while this connection is subscribed.
            panel.Connection = ConnectionStatus.Online;

            // WaitAsync bounds the wait to 60 seconds and throws TimeoutException if no matching
            // message arrives in that time.
            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // The message keys are compared exactly as sent: statusId in camel case, Connection as
            // the state's own name.
            Assert.Equal(panel.StatusId, message["statusId"]);
            Assert.Equal("Online", message["Connection"]);
        }

        [Fact]
        public async Task ABrowserOnAPartitionGetsASchlageLockStatus()
        {
            await using var web = new SignedInWebServer();
            var factory = web.Factory;
            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                    options.Headers["Cookie"] = web.Cookie;
                })
                .Build();
            // The payload is kept as a JsonElement because the test reads it by property names
            // rather than as a dictionary.
            var received = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Unlike the first test, any status message completes the wait, because nothing else
            // is reported to this connection.
            hub.On<JsonElement>("status", message => received.TrySetResult(message));
            await hub.StartAsync();
            // Init must finish before the lock status is reported, or the message would be sent
            // before this connection had joined.
            await hub.InvokeAsync("Init", "status", (int?)3);

            // Of these arguments, the test checks only "lock-1" as statusId and "Secure" as
            // engageStatus; Guid.Empty is the tenant and 3 is the same value passed to Init.
            await factory.Services.GetRequiredService<IRealtimeNotificationReporter>().SchlageLockStatus(Guid.Empty, "lock-1", 3, 1, false, true, false, "Secure", null, null);

            var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal("lock-1", message.GetProperty("statusId").GetString());
            Assert.Equal("Secure", message.GetProperty("engageStatus").GetString());
        }

        [Fact]
        public async Task ABrowserLeavesTheKeypadOfAPanelWhoseKeypadCannotBeUsed()
        {
            await using var web = new SignedInWebServer();
            var factory = web.Factory;
            int panelId;
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Unlike the health test, this customer gets no trial licence data.
                var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1" };
                var panel = new RENBELIXAlarmPanel
                {
                    Name = "Hall", Type = AlarmPanelType.RENBELIX, IntegrationId = "100000000001", IntegrationAccessCode = "1", InstallerCode = "1", MasterCode = "1",
                    Site = new Site("Site", null, "UTC") { Customer = customer, Partition = new Partition("Partition") { Customer = customer } },
                    AlarmServer = new RENBELIXAlarmServer { Name = "Alarm bridge", TimeZone = "UTC", AlarmType = AlarmPanelType.RENBELIX, PublicKey = "key" },
                };
                // The alarm bridge is saved along with the panel, and the hub then looks the panel
                // up by the id read on the next lines.
                db!.AlarmPanels.Add(panel);
                await db.SaveChangesAsync();
                panelId = panel.Id;
            }
            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                    options.Headers["Cookie"] = web.Cookie;
                })
                .Build();
            // This test registers no status handler, because it checks only the return values of
            // the keypad calls.
            await hub.StartAsync();

            // The panel's bridge is not connected, so its keypad cannot be used: it is not joined, but it can be left.
            Assert.Equal("NotSupported", await hub.InvokeAsync<string>("SubscribeToVirtualKeypad", panelId));
            // Leaving answers Success even though the earlier call never joined the keypad.
            Assert.Equal("Success", await hub.InvokeAsync<string>("UnsubscribeVirtualKeypad", panelId));
        }
    }
}
