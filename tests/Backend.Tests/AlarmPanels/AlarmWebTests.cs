using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Security;
using Backend.Tests.Status;

namespace Backend.Tests.AlarmPanels
{
    /// <summary>
    /// The web server in a vendor build that has RENBELIX, with a bridge on /rt/alarmHub played by a hub client
    /// that calls the hub as 034's WebServerSignalRClient and event emitter do: it asks to be a new alarm server,
    /// is accepted by the administrator at /api/AlarmServers and logs in with the secret the hub sent it; a panel
    /// is added with its integration id, and the bridge reads it and reports its two partitions and four zones.
    /// </summary>
    public class AlarmWebFixture : IAsyncLifetime
    {
        public const string IntegrationId = "100000000001";

        /// <summary>The main vendor build with RENBELIX switched on.</summary>
        private sealed class RENBELIXVendor : VendorSpecific.VendorFeatures
        {
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.RENBELIX;
        }

        private readonly SignedInWebServer _server = new();
        private readonly PKICrypto _bridgeKey = new();
        public WebApplicationFactory<App.WebServer.Program> Factory;
        public HttpClient Client;
        public HubConnection Bridge;
        public readonly ConcurrentQueue<(string Method, string Args)> Received = new();
        public int ServerId, PanelId, PartitionId, CustomerId;
        public bool LoggedIn;
        public string PanelRead;

        public async Task InitializeAsync()
        {
            Factory = _server.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(services =>
            {
                var vendor = new RENBELIXVendor();
                var features = new ConfigurationBuilder();
                vendor.GenerateFeatureConfig(features);
                services.AddSingleton<IVendorFeatures>(vendor);
                services.AddSingleton<IFeatureDefinitionProvider>(new ConfigurationFeatureDefinitionProvider(features.Build()));
            }));
            int siteId;
            using (var db = await Db())
            {
                var customer = SignedInWebServer.InTrial(Factory.Services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" });
                var partition = new Partition("Main") { Customer = customer };
                var site = new Site("HQ", null, "UTC") { Customer = customer, Partition = partition };
                db.AddRange(site, new Administrator("Ann", "Lee", "annlee", "ann@example.com", true) { Customer = customer });
                await db.SaveChangesAsync();
                (siteId, PartitionId, CustomerId) = (site.Id, partition.Id, customer.Id);
            }
            Client = Factory.CreateClient();
            Client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(Factory, SignedInWebServer.SysAdmin()));

            Bridge = new HubConnectionBuilder()
                .WithUrl(new Uri(Factory.Server.BaseAddress, "rt/alarmHub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => Factory.Server.CreateHandler();
                })
                .Build();
            var authorized = new TaskCompletionSource<(int Id, string WebKey, string Secret)>(TaskCreationOptions.RunContinuationsAsynchronously);
            Bridge.On<int, string, string>("Authorize", (id, webKey, secret) => authorized.TrySetResult((id, webKey, secret)));
            Bridge.On<string, int, AlarmArmState>("ArmPartitionAsync", (id, index, state) => Received.Enqueue(("ArmPartitionAsync", $"{id} {index} {state}")));
            Bridge.On<Guid>("SendAck", id => Received.Enqueue(("SendAck", id.ToString())));
            await Bridge.StartAsync();

            Assert.True(await Bridge.InvokeAsync<bool>("NewRENBELIXServer", 0, _bridgeKey.EncodePublicKey()));
            var unknown = await Send(HttpMethod.Get, "/api/AlarmServers/Unknown");
            await Send(HttpMethod.Post, "/api/AlarmServers", new { UnknownServerId = (int)unknown["results"]![0]!["id"]!, Name = "Alarm bridge", TimeZone = "UTC", AlarmPanelType = "RENBELIX" });
            var (serverId, webKey, secret) = await authorized.Task.WaitAsync(TimeSpan.FromSeconds(60));
            ServerId = serverId;
            LoggedIn = await Bridge.InvokeAsync<bool>("Login", serverId, webKey, _bridgeKey.Encrypt(webKey, _bridgeKey.Decrypt(secret)));

            PanelId = (int)(await Send(HttpMethod.Post, "/api/AlarmPanels/RENBELIX", new
            {
                Name = "Office alarm", Type = "RENBELIX", SiteId = siteId, AlarmServerId = serverId, IntegrationId,
                IntegrationAccessCode = "12345678", InstallerCode = "5555", MasterCode = "1234",
            }))["id"]!;
            PanelRead = await Bridge.InvokeAsync<string>("GetAlarmPanel", IntegrationId);
            object Zone(int index) => new { SystemIndex = index, Label = $"Zone {index}", Attributes = new { SystemIndex = index, BypassEnable = 1 } };
            object Partition(int index, params int[] zones) => new
            {
                SystemIndex = index, Label = $"Partition {index}",
                ZoneManager = new { Zones = zones.Select(Zone).ToArray() }, AccessCodeManager = new { AccessCodes = Array.Empty<object>() },
            };
            await Bridge.InvokeAsync("SyncPanel", Guid.NewGuid(), IntegrationId, new { Partitions = new[] { Partition(1, 1, 2), Partition(2, 3, 4) } });
        }

        public async Task<MainDatabaseContext> Db() =>
            (await Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

        /// <summary>The body of a route that answers 200.</summary>
        public async Task<JsonNode> Send(HttpMethod method, string route, object body = null)
        {
            using var request = new HttpRequestMessage(method, route);
            if (body != null)
                request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using var response = await Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{method} {route}: {(int)response.StatusCode} {text}");
            return JsonNode.Parse(text)!;
        }

        public async Task DisposeAsync()
        {
            await Bridge.DisposeAsync();
            Client.Dispose();
            await Factory.DisposeAsync();
            await _server.DisposeAsync();
        }
    }

    [Collection("Status metadata")]
    public class AlarmWebTests : IClassFixture<AlarmWebFixture>
    {
        private readonly AlarmWebFixture _web;

        public AlarmWebTests(AlarmWebFixture web)
        {
            _web = web;
        }

        [Fact]
        public async Task AnAcceptedBridgeLogsInWithTheSecretSentForItsKey()
        {
            Assert.True(_web.LoggedIn);
            using var db = await _web.Db();
            Assert.Empty(db.UnknownAlarmServers);
            Assert.NotNull((await db.RENBELIXAlarmServers.SingleAsync(s => s.Id == _web.ServerId)).LastLogin);
            Assert.Equal("Alarm bridge", (string)(await _web.Send(HttpMethod.Get, "/api/AlarmServers"))["results"]![0]!["name"]!);
        }

        [Fact]
        public async Task AServerIsNotReplacedWhileItsBridgeIsConnected()
        {
            var refused = await _web.Client.PostAsync($"/api/AlarmServers/{_web.ServerId}/Replace/0", null);
            Assert.Contains("must be not connected", await refused.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task APanelAddedWithItsIntegrationIdListsThePartitionsAndZonesItsBridgeReports()
        {
            Assert.Contains("\"MasterCode\":\"1234\"", _web.PanelRead);
            var partitions = await _web.Send(HttpMethod.Get, $"/api/AlarmPartitions/RENBELIX/Panel/{_web.PanelId}");
            var zones = await _web.Send(HttpMethod.Get, $"/api/AlarmZones/RENBELIX/Panel/{_web.PanelId}");
            var joined = await _web.Send(HttpMethod.Get, $"/api/AlarmPanels/RENBELIX/{_web.PanelId}/JoinTable");
            Assert.Equal(2, (int)partitions["totalRecords"]!);
            Assert.Equal(4, (int)zones["totalRecords"]!);
            Assert.Equal("1:1 1:2 2:3 2:4", string.Join(" ", joined["result"]!.AsArray().Select(j => $"{j!["partitionIndex"]}:{j["zoneIndex"]}")));
        }

        [Fact]
        public async Task AnArmCommandFromTheWebReachesThePanelsBridge()
        {
            int partition1;
            using (var db = await _web.Db())
                partition1 = (await db.AlarmPartitions.SingleAsync(p => p.AlarmPanelId == _web.PanelId && p.SystemIndex == 1)).Id;

            var answer = await _web.Send(HttpMethod.Post, "/api/IxroViamands/ArmPartition", new { PartitionIds = new[] { partition1 }, State = "Away" });

            Assert.Equal(partition1, (int)answer["success"]![0]!);
            await BridgeFixture.Until(() => _web.Received.Contains(("ArmPartitionAsync", $"{AlarmWebFixture.IntegrationId} 1 Away")));
        }

        [Fact]
        public async Task AZoneAlarmFromTheBridgeIsStoredAsANotificationOfItsZoneAndAcknowledged()
        {
            await _web.Send(HttpMethod.Post, "/api/NotificationRules", new
            {
                _web.PartitionId, DestinationSinkId = "database", Accept = true, NotificationTypesCSV = "ALARM_ZONE_ALARM_STATE",
            });
            var eventId = Guid.NewGuid();
            // As the bridge's event emitter sends a buffered zone notification (the zone by its index on the panel).
            await _web.Bridge.InvokeAsync("ProcessEvent", eventId, Guid.Empty, _web.PartitionId, _web.CustomerId, AlarmWebFixture.IntegrationId, new AlarmEvent
            {
                UTCTime = DateTime.UtcNow, StateId = "ALARM_ZONE_ALARM_STATE", StateVal = "IN_ALARM|Burglary", AlarmPanelId = _web.PanelId, AlarmZoneId = 3,
            });

            await BridgeFixture.Until(() => _web.Received.Contains(("SendAck", eventId.ToString())));
            StoredNotification stored = null;
            await BridgeFixture.Until(() =>
            {
                using var db = _web.Db().GetAwaiter().GetResult();
                stored = db.StoredNotifications.Include(n => n.AlarmZoneNotification).ThenInclude(z => z.Zone)
                    .SingleOrDefault(n => n.StateType == "ALARM_ZONE_ALARM_STATE");
                return stored != null;
            });
            Assert.Equal("IN_ALARM|BURGLARY", stored.StateVal, ignoreCase: true);
            Assert.Equal(3, (int)stored.AlarmZoneNotification.Zone.SystemIndex);
        }
    }
}
