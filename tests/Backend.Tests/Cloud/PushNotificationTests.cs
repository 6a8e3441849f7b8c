/*
 * Links the server to a StandInPortal and registers two push targets for the signed-in
 * administrator. It then feeds one door-contact state change into the notification processor and
 * polls the portal until two ServerPushNotification messages arrive. The "webpush" rule is saved
 * and loaded into the rule manager before the notification is raised, and the hub must be
 * authorized before the tokens are registered. The finally block clears the stored link
 * credentials so other tests start unlinked.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Obsidian;
using ProtectorNet.Stubs.ObsidianPortalStandIn;
using Backend.Tests.Status;

namespace Backend.Tests.Cloud
{
    /// <summary>
    /// Push notifications to the phone app through the portal (067 WebPushMessageQueue's "Obsidian" queue, 036 PushNotifications):
    /// the administrator's phone push token (PUT /api/Administrators/Push) and a phone's device token (/api/Obsidian/AddDeviceToken),
    /// a door-forced notification routed to him by a "webpush" rule, and the portal stand-in receiving ServerPushNotification
    /// with each token and the message.
    /// </summary>
    [Collection("Status metadata")]
    public class PushNotificationTests
    {
        /// <summary>The main vendor build with the Online flag, which the hub connection needs (neither build here has it).</summary>
        private sealed class OnlineVendorFeatures : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// The OR keeps the base build's flags and adds only Online.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.Online;
        }

        [Fact]
        public async Task ADoorForcedNotificationIsPushedToTheAdministratorsPhoneThroughThePortal()
        {
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            {
                s.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address });
                s.AddSingleton<IVendorFeatures>(new OnlineVendorFeatures());
            }));
            int partitionId;
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" });
                var partition = new Partition("Main") { Customer = customer };
                // The partition and the administrator are saved first, so that partition.Id is
                // assigned before the rule refers to it.
                db!.AddRange(partition, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer, Language = "en-US" });
                await db.SaveChangesAsync();
                partitionId = partition.Id;
                // OwnerId "1" routes matches to administrator 1 through the webpush sink. The rule
                // takes only door contact state notifications whose expression STATE=FORCED_OPEN
                // holds.
                db.Add(new NotificationRule
                {
                    CustomerId = customer.Id, PartitionId = partitionId, OwnerId = "1", DestinationSinkId = "webpush",
                    Accept = true, Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
                });
                await db.SaveChangesAsync();
            }
            // This loads the tenant's rules, including the one just saved, into the IRuleManager
            // before the notification is processed.
            await factory.Services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, factory.Services.GetRequiredService<IRuleManager>());
            var store = factory.Services.GetRequiredService<LinkCredentialStore>();
            var hub = factory.Services.GetRequiredService<ObsidianSignalRClientV2>();
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
            try
            {
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key })).StatusCode);
                // Polls every 100 ms for up to 60 seconds until the hub has logged in, since
                // pushes are sent to the portal over it.
                var until = DateTime.UtcNow.AddSeconds(60);
                while (!hub.Authorized && DateTime.UtcNow < until)
                    await Task.Delay(100);
                Assert.True(hub.Authorized);
                // This stores the phone push token for the signed-in administrator 1.
                Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/Administrators/Push", new { Token = "phone-token-1" })).StatusCode);
                // This adds a device token; the last path segment is the device's name.
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/Obsidian/AddDeviceToken/device-token-2/Ada-phone", null)).StatusCode);

                // The state value is given in lower case while the rule says FORCED_OPEN; the two
                // pushes expected below show that they still match.
                await factory.Services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty,
                    new CreateNotificationContext(1, partitionId, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE).WithStateVal("forced_open").Finalize());

                List<JsonNode> pushes = [];
                until = DateTime.UtcNow.AddSeconds(60);
                while (pushes.Count < 2 && DateTime.UtcNow < until)
                {
                    // Only ServerPushNotification messages are kept, and Args[0] is each message's
                    // payload.
                    pushes = (await portalClient.GetFromJsonAsync<JsonArray>("/standin/messages"))!.Where(m => m!["Method"]!.ToString() == "ServerPushNotification").Select(m => m!["Args"]![0]!).ToList();
                    if (pushes.Count < 2)
                        await Task.Delay(100);
                }
                // Order() sorts the tokens, so the order the portal received the two pushes in
                // does not matter; device-token-2 sorts before phone-token-1.
                Assert.Equal(["device-token-2", "phone-token-1"], pushes.Select(p => p["pushToken"]!.ToString()).Order());
                // Contains rather than Equal lets the pushed message carry more text around the
                // door-forced sentence.
                Assert.All(pushes, p => Assert.Contains("Door forced open.", p["message"]!.ToString()));
            }
            finally
            {
                // Saving null removes the link credentials this test wrote.
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }
    }
}
