/*
 * Checks the web server's side of the cloud-managed locks. The first test points the web server's
 * configuration at a local cloud from StandInEngageCloud, adds a cloud site through the API, and
 * registers a gateway and a lock directly at the cloud. It then syncs them into the database and
 * finds the trial licence refusing the lock as a door. The second test replaces the notification
 * processor with a recorder, seeds the gateway as a panel, and calls the server link directly. It
 * expects one panel status per connect and disconnect, and nothing for an audit of a lock that is
 * no door. FirstRun seeds both tests.
 */
using System.Net;
using System.Text;
using Backend.Tests.Status;
using Backend.Tests.WebServer;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Stubs.EngageCloudStandIn;

namespace Backend.Tests.Schlage
{
    /// <summary>
    /// The web server's side of Schlage ENGAGE: the cloud account (/api/EngageCloudService against the cloud
    /// stand-in), the gateway controllers (/api/Schlage) and the link the Schlage Server calls (085).
    /// </summary>
    public class EngageWebServerTests
    {
        /// <summary>
        /// The gateway's long serial; it serves as the cloud device's long serial, the key in the
        /// gateway routes and the audit's GatewayId.
        /// </summary>
        private const string Gateway = "000000001234";
        /// <summary>
        /// The lock's serial, sent as both its short and long serial and used as the audit's
        /// DeviceId.
        /// </summary>
        private const string Lock = "A1B2C3D4E5F60001";

        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// A customer in the trial with a partition and site, as the first run leaves it (with a door holiday group).
        /// </summary>
        private static async Task<(int PartitionId, int SiteId)> FirstRun(IServiceProvider services)
        {
            // The seeded rows hang off the site through navigation properties, so adding the site
            // inserts its partition and customer with it.
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" });
            var partition = new Partition("Main") { Customer = customer };
            var site = new Site("Head office", null, "UTC") { Customer = customer, Partition = partition };
            db!.Sites.Add(site);
            db.HolidayDoorGroups.Add(new HolidayDoorGroup("Holidays") { Partition = partition });
            db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
            // The ids are read only after saving, which is when the database assigns them.
            await db.SaveChangesAsync();
            return (partition.Id, site.Id);
        }

        [Fact]
        public async Task A_gateway_commissioned_in_the_cloud_is_synced_in_and_the_trial_refuses_its_lock_as_a_door()
        {
            // The cloud account's email and password must match the credentials posted to
            // AddEngageSite and the app client's basic header below.
            using var cloud = new StandInEngageCloud(12034, "admin@example.com", "Engage#1");
            using var server = new TestWebServer();
            // Layers an in-memory setting over the app's configuration, so the web server's cloud
            // address resolves to the local cloud for this host only.
            using var web = server.WithWebHostBuilder(builder => builder.ConfigureAppConfiguration((_, config) =>
                config.AddInMemoryCollection(new Dictionary<string, string?> { ["Engage:CloudAddress"] = cloud.Address + "/" })));
            var (partitionId, siteId) = await FirstRun(web.Services);
            using var client = web.CreateClient();
            // The cookie is issued for the system administrator, not for the seeded administrator.
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(web, SignedInWebServer.SysAdmin()));

            var added = await client.PostAsync("/api/EngageCloudService/AddEngageSite", Json(
                $"{{\"Email\":\"admin@example.com\",\"Password\":\"Engage#1\",\"Name\":\"Locks\",\"PartitionId\":{partitionId},\"SiteId\":{siteId}}}"));
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // Assert.Single proves the add made exactly one cloud site; its reference names the
            // site in the device URLs and in the sync route.
            var site = Assert.Single(cloud.Sites).SiteReference;
            // The vendor's phone app commissions the gateway and a lock into the site.
            using var app = new HttpClient();
            // The basic credentials are base64 of "email:password", the same account the cloud was
            // created with.
            app.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin@example.com:Engage#1")));
            // The first device is the gateway, whose long serial is Gateway; the next post adds
            // the lock under the same site.
            await app.PostAsync($"{cloud.Address}/sites/{site}/devices", Json($"{{\"FriendlyName\":\"Lobby\",\"DeviceType\":\"gwe\",\"SerialNumberShort\":\"1234\",\"SerialNumberLong\":\"{Gateway}\"}}"));
            await app.PostAsync($"{cloud.Address}/sites/{site}/devices", Json($"{{\"FriendlyName\":\"Front\",\"DeviceType\":\"nde\",\"SerialNumberShort\":\"{Lock}\",\"SerialNumberLong\":\"{Lock}\"}}"));

            // The sync is keyed by the cloud site reference and needs no body.
            var synced = await client.PutAsync($"/api/EngageCloudService/SyncEngageDevices/{site}", null);
            Assert.True(synced.StatusCode == HttpStatusCode.OK, await synced.Content.ReadAsStringAsync());
            // The gateway is read back by its long serial; the name "Lobby" shows that the sync
            // stored the cloud's friendly name.
            var gateway = await client.GetAsync($"/api/Schlage/DB/SchlageGateway/{Gateway}");
            Assert.Contains("\"name\":\"Lobby\"", await gateway.Content.ReadAsStringAsync());

            var door = await client.PostAsync($"/api/Schlage/Gateway/AddLinkedEdgeDeviceAsDoor/{Gateway}/{Lock}", null);
            // The trial licence holds no locksets (the licence stays in force).
            Assert.Equal(HttpStatusCode.BadRequest, door.StatusCode);
            // The message check pins the refusal to the licence, so an unrelated bad request would
            // not pass.
            Assert.Contains("License does not allow the installation of additional locksets", await door.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Records what the audit processor hands on to the notification engine.
        /// </summary>
        private sealed class RecordingProcessor : INotificationProcessor
        {
            /// <summary>
            /// Public so the test can read what was recorded; the lock keeps adds from simultaneous
            /// calls from interleaving in the list.
            /// </summary>
            public readonly List<IProcessableNotification> Notifications = new();
            public Task Process<T>(Guid tenantId, T notification) where T : class, IProcessableNotification
            {
                lock (Notifications) Notifications.Add(notification);
                return Task.CompletedTask;
            }
            public async Task Process<T>(Guid tenantId, IEnumerable<T> notifications) where T : class, IProcessableNotification
            {
                // The batch overload forwards each item to the single overload, so both paths land
                // in the same list, in order.
                foreach (var notification in notifications) await Process(tenantId, notification);
            }
        }

        [Fact]
        public async Task The_Schlage_Server_reports_a_gateway_online_then_offline_and_a_card_audit_of_a_lock_that_is_no_door_makes_no_notification()
        {
            var processor = new RecordingProcessor();
            using var server = new TestWebServer();
            // ConfigureTestServices registers after the app's own services, so resolving
            // INotificationProcessor yields this recorder.
            using var web = server.WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services.AddSingleton<INotificationProcessor>(processor)));
            var (partitionId, siteId) = await FirstRun(web.Services);
            SchlageGateway gateway;
            using (var db = await web.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // The gateway as the cloud sync adds it (a panel); its locks stay out: the trial refuses them as doors.
                var partition = db!.Partitions.Single(e => e.Id == partitionId);
                // PanelMacAddress is set to the short serial, the same value the connected
                // notification passes as its second argument.
                gateway = new SchlageGateway { Name = "Lobby", SerialNumberLong = Gateway, SerialNumberShort = "1234", PanelMacAddress = "1234",
                    PanelModel = "Engage-Gateway", CustomerId = partition.CustomerId, PartitionId = partitionId, SiteId = siteId };
                db.Panels.Add(gateway);
                await db.SaveChangesAsync();
            }
            var link = web.Services.GetRequiredService<IEngageWebServerLink>();

            // Connect is reported with the short serial, and disconnect with the long one.
            await link.EngageGatewayConnectedNotification(Guid.Empty, "1234", partitionId, gateway.CustomerId, true, gateway);
            await link.EngageGatewayDisconnectedNotification(Guid.Empty, Gateway, PanelDisconnectionReason.AdminRequestedDisconnection);
            // A card granted at a lock that is no door: the audit processor finds no door and drops it (it logs a warning).
            await link.EngageAuditProcessing(Guid.Empty, new EngageAuditWrapper
            {
                GatewayId = Gateway, DeviceId = Lock, LinkId = "1", OccurredOnUTC = DateTime.UtcNow, AuditType = EngageAuditType.PassThrough
            });

            // Exactly two notifications, both panel status: the audit for the lock that is no door
            // adds none.
            Assert.Equal(new[] { "PANEL_STATUS", "PANEL_STATUS" }, processor.Notifications.Select(e => e.NotificationType));
            Assert.Equal("ONLINE", processor.Notifications[0].NotificationValue);
            // Only the OFFLINE prefix is checked; the test leaves the rest of the value open.
            Assert.StartsWith("OFFLINE", processor.Notifications[1].NotificationValue);
        }
    }
}
