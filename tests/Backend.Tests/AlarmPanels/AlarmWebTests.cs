/*
 * A shared fixture builds a web server with feature overrides and seeds a customer, partition,
 * site and administrator in the Guid.Empty tenant database. It then signs an HTTP client in as the
 * system administrator and plays one bridge through onboarding. The bridge registers with id 0,
 * the administrator accepts the unknown server, the bridge waits for Authorize and logs in, a
 * panel is added, the bridge reads it back and syncs two partitions of two zones each. All tests
 * in the class use this one fixture, its client and its connected bridge, so what one test writes
 * stays visible to the others. Commands the web server sends the bridge land in Received, tests
 * start extra bridges with fresh keys through StartBridge, and asynchronous results are awaited
 * with BridgeFixture.Until.
 */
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
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.StatusManager.Abstract;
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
        /// <summary>
        /// The first argument of every command the fixture's bridge receives, so tests expect it in
        /// each Received entry.
        /// </summary>
        public const string IntegrationId = "100000000001";

        /// <summary>The main vendor build with RENBELIX and the automation (ActionControlEngine) switched on.</summary>
        private sealed class RENBELIXVendor : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// The two flags are ORed onto the base vendor's flags, so every base flag stays on.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.RENBELIX | VendorFeatureFlags.ActionControlEngine;
        }

        /// <summary>
        /// Supplies the base factory and the sign-in helpers; it is disposed last.
        /// </summary>
        private readonly SignedInWebServer _server = new();
        /// <summary>
        /// The public part is registered as the bridge's key, and its private part decrypts the
        /// secret in Authorize.
        /// </summary>
        private readonly PKICrypto _bridgeKey = new();
        public WebApplicationFactory<App.WebServer.Program> Factory;
        public HttpClient Client;
        public HubConnection Bridge;
        /// <summary>
        /// Each entry holds the command name and its arguments joined by single spaces.
        /// </summary>
        public readonly ConcurrentQueue<(string Method, string Args)> Received = new();
        /// <summary>
        /// Set once by InitializeAsync and only read by the tests.
        /// </summary>
        public int ServerId, PanelId, PartitionId, CustomerId, SiteId;
        public bool LoggedIn;
        public string PanelRead;

        public async Task InitializeAsync()
        {
            // WithWebHostBuilder returns a derived factory, and test services replace the
            // registrations so vendor features and feature-flag definitions both come from
            // RENBELIXVendor.
            Factory = _server.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(services =>
            {
                var vendor = new RENBELIXVendor();
                var features = new ConfigurationBuilder();
                // The vendor fills the configuration builder, and the provider below reads the
                // built configuration, so feature gates follow the vendor's flags.
                vendor.GenerateFeatureConfig(features);
                services.AddSingleton<IVendorFeatures>(vendor);
                services.AddSingleton<IFeatureDefinitionProvider>(new ConfigurationFeatureDefinitionProvider(features.Build()));
            }));
            int siteId;
            using (var db = await Db())
            {
                var customer = SignedInWebServer.InTrial(Factory.Services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Main") { Customer = customer };
                var site = new Site("HQ", null, "UTC") { Customer = customer, Partition = partition };
                // Adding the site brings in its customer and partition through navigation
                // properties, so they need no separate Add.
                db.AddRange(site, new Administrator("Ann", "Lee", "annlee", "ann@example.com", true) { Customer = customer },
                    new DoorTimeZone("Card always", "") { Partition = partition }, new HolidayDoorGroup("No holidays", "") { Partition = partition });
                // Database ids exist only after this save, which is why the tuple assignment comes
                // after it.
                await db.SaveChangesAsync();
                (siteId, PartitionId, CustomerId) = (site.Id, partition.Id, customer.Id);
                SiteId = siteId;
            }
            Client = Factory.CreateClient();
            // Every request through Client carries this session cookie, which Send relies on for
            // routes that need the administrator.
            Client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(Factory, SignedInWebServer.SysAdmin()));

            // Handlers are registered before StartAsync so no message sent right after connecting
            // is missed.
            Bridge = Connect();
            // TrySetResult keeps only the first Authorize, and RunContinuationsAsynchronously
            // keeps the awaiting setup code off SignalR's receive callback.
            var authorized = new TaskCompletionSource<(int Id, string WebKey, string Secret)>(TaskCreationOptions.RunContinuationsAsynchronously);
            Bridge.On<int, string, string>("Authorize", (id, webKey, secret) => authorized.TrySetResult((id, webKey, secret)));
            // For example, arming partition 1 Away on this panel is stored as
            // ("ArmPartitionAsync", "100000000001 1 Away").
            Bridge.On<string, int, AlarmArmState>("ArmPartitionAsync", (id, index, state) => Received.Enqueue(("ArmPartitionAsync", $"{id} {index} {state}")));
            Bridge.On<string, int>("DisarmPartitionAsync", (id, index) => Received.Enqueue(("DisarmPartitionAsync", $"{id} {index}")));
            Bridge.On<string>("SendMessage", message => Received.Enqueue(("SendMessage", message)));
            Bridge.On<string, int>("ResetDuress", (id, index) => Received.Enqueue(("ResetDuress", $"{id} {index}")));
            Bridge.On<string, int, ToggleState>("SetDoorChimeStateAsync", (id, index, state) => Received.Enqueue(("SetDoorChimeStateAsync", $"{id} {index} {state}")));
            // Acknowledgements of events this bridge sent are stored as the Guid's text.
            Bridge.On<Guid>("SendAck", id => Received.Enqueue(("SendAck", id.ToString())));
            await Bridge.StartAsync();

            // Id 0 marks a new bridge, which the web server keeps as an unknown alarm server.
            Assert.True(await Bridge.InvokeAsync<bool>("NewRENBELIXServer", 0, _bridgeKey.EncodePublicKey()));
            var unknown = await Send(HttpMethod.Get, "/api/AlarmServers/Unknown");
            // The first unknown server listed is accepted with a name, time zone and type, and the
            // web server answers by sending Authorize to the bridge.
            await Send(HttpMethod.Post, "/api/AlarmServers", new { UnknownServerId = (int)unknown["results"]![0]!["id"]!, Name = "Alarm bridge", TimeZone = "UTC", AlarmPanelType = "RENBELIX" });
            // WaitAsync throws a TimeoutException after 60 seconds, so setup fails instead of
            // hanging.
            var (serverId, webKey, secret) = await authorized.Task.WaitAsync(TimeSpan.FromSeconds(60));
            ServerId = serverId;
            // The result is stored here rather than asserted;
            // AnAcceptedBridgeLogsInWithTheSecretSentForItsKey checks it.
            LoggedIn = await LogIn(Bridge, _bridgeKey, (serverId, webKey, secret));

            // The panel is tied to the accepted server and the seeded site; the id in the response
            // becomes PanelId.
            PanelId = (int)(await Send(HttpMethod.Post, "/api/AlarmPanels/RENBELIX", new
            {
                Name = "Office alarm", Type = "RENBELIX", SiteId = siteId, AlarmServerId = serverId, IntegrationId,
                IntegrationAccessCode = "12345678", InstallerCode = "5555", MasterCode = "1234",
            }))["id"]!;
            // Kept so a test can check which codes the bridge is given for the panel.
            PanelRead = await Bridge.InvokeAsync<string>("GetAlarmPanel", IntegrationId);
            object Zone(int index) => new { SystemIndex = index, Label = $"Zone {index}", Attributes = new { SystemIndex = index, BypassEnable = 1 } };
            object Partition(int index, params int[] zones) => new
            {
                SystemIndex = index, Label = $"Partition {index}",
                ZoneManager = new { Zones = zones.Select(Zone).ToArray() }, AccessCodeManager = new { AccessCodes = Array.Empty<object>() },
            };
            // Partition 1 holds zones 1 and 2 and partition 2 holds zones 3 and 4, which the join
            // test later expects as "1:1 1:2 2:3 2:4"; the acknowledgement is not awaited.
            await Bridge.InvokeAsync("SyncPanel", Guid.NewGuid(), IntegrationId, new { Partitions = new[] { Partition(1, 1, 2), Partition(2, 3, 4) } });
        }

        /// <summary>A bridge's connection to /rt/alarmHub, not started.</summary>
        public HubConnection Connect() => new HubConnectionBuilder()
            .WithUrl(new Uri(Factory.Server.BaseAddress, "rt/alarmHub"), options =>
            {
                // Long polling runs as plain HTTP requests, which the test server's in-memory
                // handler can carry.
                options.Transports = HttpTransportType.LongPolling;
                options.HttpMessageHandlerFactory = _ => Factory.Server.CreateHandler();
            })
            .Build();

        /// <summary>Starts a bridge's connection that keeps each Authorize the web server sends it.</summary>
        public async Task<(HubConnection Hub, ConcurrentQueue<(int Id, string WebKey, string Secret)> Authorized)> StartBridge()
        {
            var hub = Connect();
            // Unlike the fixture's TaskCompletionSource, the queue keeps every Authorize, so a
            // test can pick the one for a given server id or key.
            var authorized = new ConcurrentQueue<(int, string, string)>();
            hub.On<int, string, string>("Authorize", (id, webKey, secret) => authorized.Enqueue((id, webKey, secret)));
            await hub.StartAsync();
            return (hub, authorized);
        }

        /// <summary>A bridge's own key pair (a PKICrypto keeps its pair in the file it is given).</summary>
        public static PKICrypto NewKey()
        {
            // A unique temporary path keeps keys made by different tests apart.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".key");
            var key = new PKICrypto();
            key.GenerateOrLoad(path);
            // The file is removed once the pair is made, and the returned object is used
            // afterwards without it.
            File.Delete(path);
            return key;
        }

        public async Task<int> UnknownServerOf(PKICrypto key)
        {
            using var db = await Db();
            // SingleAsync throws when no unknown server, or more than one, has this key, so
            // callers also use it as a check that the bridge was recorded.
            return (await db.UnknownAlarmServers.SingleAsync(u => u.PublicKey == key.EncodePublicKey())).Id;
        }

        /// <summary>A bridge logs in as the web server's Authorize tells it (WebServerSignalRClient).</summary>
        public static Task<bool> LogIn(HubConnection hub, PKICrypto key, (int Id, string WebKey, string Secret) authorize) =>
            hub.InvokeAsync<bool>("Login", authorize.Id, authorize.WebKey, key.Encrypt(authorize.WebKey, key.Decrypt(authorize.Secret)));

        /// <summary>
        /// Guid.Empty is the tenant seeded in InitializeAsync; the result is non-null-asserted, and
        /// each caller disposes the context.
        /// </summary>
        public async Task<MainDatabaseContext> Db() =>
            (await Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

        /// <summary>The body of a route that answers 200.</summary>
        public async Task<JsonNode> Send(HttpMethod method, string route, object body = null)
        {
            // The body is serialized with System.Text.Json defaults, so property names go out as
            // written.
            using var request = new HttpRequestMessage(method, route);
            if (body != null)
                request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using var response = await Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // On failure the message shows the method, route, numeric status and response body.
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{method} {route}: {(int)response.StatusCode} {text}");
            // A 200 response whose body is not JSON makes Parse throw.
            return JsonNode.Parse(text)!;
        }

        /// <summary>
        /// Disposed in order: the bridge, then the client, the derived factory and finally the base
        /// server.
        /// </summary>
        public async Task DisposeAsync()
        {
            await Bridge.DisposeAsync();
            Client.Dispose();
            await Factory.DisposeAsync();
            await _server.DisposeAsync();
        }
    }

    /// <summary>
    /// Shares its collection name with AlarmHubTests, so xUnit runs these classes one after the
    /// other, not in parallel.
    /// </summary>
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
            // Accepting the fixture's bridge took it off the unknown servers.
            Assert.Empty(db.UnknownAlarmServers);
            // LastLogin is set only by a successful login.
            Assert.NotNull((await db.RENBELIXAlarmServers.SingleAsync(s => s.Id == _web.ServerId)).LastLogin);
            Assert.Equal("Alarm bridge", (string)(await _web.Send(HttpMethod.Get, "/api/AlarmServers"))["results"]![0]!["name"]!);
        }

        [Fact]
        public async Task AServerIsNotReplacedWhileItsBridgeIsConnected()
        {
            // Id 0 names no unknown server; the refusal is checked by its message text, not by
            // status code.
            var refused = await _web.Client.PostAsync($"/api/AlarmServers/{_web.ServerId}/Replace/0", null);
            Assert.Contains("must be not connected", await refused.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ABridgeWhoseLoginIsRefusedIsReauthenticatedUnderItsServersId()
        {
            // A separate bridge, so the fixture's bridge and its login stay untouched.
            var (hub, authorized) = await _web.StartBridge();
            await using var _ = hub;
            var oldKey = AlarmWebFixture.NewKey();
            var newKey = AlarmWebFixture.NewKey();
            await hub.InvokeAsync<bool>("NewRENBELIXServer", 0, oldKey.EncodePublicKey());
            // The response id is the new server's id, which the bridge later asks again under.
            int serverId = (int)(await _web.Send(HttpMethod.Post, "/api/AlarmServers", new { UnknownServerId = await _web.UnknownServerOf(oldKey), Name = "Store bridge", TimeZone = "UTC", AlarmPanelType = "RENBELIX" }))["id"]!;
            // The bridge was set up again with a new key: the web server refuses its login, and it asks again under its server's id.
            Assert.False(await hub.InvokeAsync<bool>("Login", serverId, "", "not a proof"));
            // Until it is logged in, what it reports of a partition changes nothing.
            Assert.False(await hub.InvokeAsync<bool>("UpdatePartitionStatus", Guid.NewGuid(), Guid.Empty, _web.PanelId, _web.PartitionId, AlarmWebFixture.IntegrationId,
                new { PartitionIndex = 1, States = new Dictionary<string, string> { ["AlarmSource"] = "Fire" } }));
            // A nonzero id asks to rejoin that server; the new key is then recorded as an unknown
            // server, as the next line's SingleAsync confirms.
            await hub.InvokeAsync<bool>("NewRENBELIXServer", serverId, newKey.EncodePublicKey());
            await _web.UnknownServerOf(newKey);

            // Reauthenticating makes the web server send an Authorize whose secret is encrypted
            // for the key now on record.
            await _web.Send(HttpMethod.Post, $"/api/AlarmServers/{serverId}/Reauthenticate");

            // The queue can also hold the Authorize sent on acceptance, encrypted for the old key,
            // so only one the new key can decrypt counts.
            await BridgeFixture.Until(() => authorized.Any(a => a.Id == serverId && TryDecrypt(newKey, a.Secret)));
            // Single fails if more than one Authorize decrypts with the new key.
            Assert.True(await AlarmWebFixture.LogIn(hub, newKey, authorized.Single(a => TryDecrypt(newKey, a.Secret))));
            using var db = await _web.Db();
            Assert.Equal(newKey.EncodePublicKey(), (await db.RENBELIXAlarmServers.SingleAsync(s => s.Id == serverId)).PublicKey);
        }

        [Fact]
        public async Task ANewBridgeReplacesAServerWhoseBridgeIsGoneAndLogsInUnderItsId()
        {
            var goneKey = AlarmWebFixture.NewKey();
            var (gone, goneAuthorized) = await _web.StartBridge();
            await gone.InvokeAsync<bool>("NewRENBELIXServer", 0, goneKey.EncodePublicKey());
            int serverId = (int)(await _web.Send(HttpMethod.Post, "/api/AlarmServers", new { UnknownServerId = await _web.UnknownServerOf(goneKey), Name = "Depot bridge", TimeZone = "UTC", AlarmPanelType = "RENBELIX" }))["id"]!;
            // Closing the first bridge leaves the server with no bridge connected, the state
            // Replace needs.
            await gone.DisposeAsync();
            var newKey = AlarmWebFixture.NewKey();
            var (hub, authorized) = await _web.StartBridge();
            await using var _ = hub;
            await hub.InvokeAsync<bool>("NewRENBELIXServer", 0, newKey.EncodePublicKey());

            // The new bridge's unknown-server id replaces the gone server's bridge.
            await _web.Send(HttpMethod.Post, $"/api/AlarmServers/{serverId}/Replace/{await _web.UnknownServerOf(newKey)}");

            // The new bridge is authorized under the replaced server's id, not under a new one.
            await BridgeFixture.Until(() => authorized.Any(a => a.Id == serverId));
            Assert.True(await AlarmWebFixture.LogIn(hub, newKey, authorized.Single(a => a.Id == serverId)));
        }

        [Fact]
        public async Task APanelOfAnOlderInstallWithNoServerIsAdoptedByTheFirstNewBridge()
        {
            int panelId;
            using (var db = await _web.Db())
            {
                // Written straight to the database with no AlarmServer.
                var panel = new RENBELIXAlarmPanel { Name = "Old alarm", SiteId = _web.SiteId, IntegrationId = "100000000009", IntegrationAccessCode = "1", InstallerCode = "1", MasterCode = "1" };
                db.RENBELIXAlarmPanels.Add(panel);
                await db.SaveChangesAsync();
                panelId = panel.Id;
            }
            var key = AlarmWebFixture.NewKey();
            var (hub, authorized) = await _web.StartBridge();
            await using var _ = hub;

            Assert.True(await hub.InvokeAsync<bool>("NewRENBELIXServer", 0, key.EncodePublicKey()));

            // No administrator accepts anything here, yet an Authorize arrives.
            await BridgeFixture.Until(() => !authorized.IsEmpty);
            Assert.True(await AlarmWebFixture.LogIn(hub, key, authorized.Single()));
            using var check = await _web.Db();
            var adopted = await check.RENBELIXAlarmPanels.Include(p => p.AlarmServer).SingleAsync(p => p.Id == panelId);
            // The adopting server's id is the one in Authorize, and its name is fixed.
            Assert.Equal((authorized.Single().Id, "Default RENBELIX Server"), (adopted.AlarmServer.Id, adopted.AlarmServer.Name));
        }

        private static bool TryDecrypt(PKICrypto key, string secret)
        {
            // Any exception counts as a secret encrypted for some other key.
            try { key.Decrypt(secret); return true; } catch (Exception) { return false; }
        }

        [Fact]
        public async Task APanelAddedWithItsIntegrationIdListsThePartitionsAndZonesItsBridgeReports()
        {
            // The panel JSON the bridge read carries the master code as it was entered.
            Assert.Contains("\"MasterCode\":\"1234\"", _web.PanelRead);
            var partitions = await _web.Send(HttpMethod.Get, $"/api/AlarmPartitions/RENBELIX/Panel/{_web.PanelId}");
            var zones = await _web.Send(HttpMethod.Get, $"/api/AlarmZones/RENBELIX/Panel/{_web.PanelId}");
            var joined = await _web.Send(HttpMethod.Get, $"/api/AlarmPanels/RENBELIX/{_web.PanelId}/JoinTable");
            Assert.Equal(2, (int)partitions["totalRecords"]!);
            Assert.Equal(4, (int)zones["totalRecords"]!);
            // Rows come out partition by partition, so the four zones read as partition:zone pairs
            // in that order.
            Assert.Equal("1:1 1:2 2:3 2:4", string.Join(" ", joined["result"]!.AsArray().Select(j => $"{j!["partitionIndex"]}:{j["zoneIndex"]}")));
        }

        [Fact]
        public async Task AnArmCommandFromTheWebReachesThePanelsBridge()
        {
            int partition1;
            using (var db = await _web.Db())
                partition1 = (await db.AlarmPartitions.SingleAsync(p => p.AlarmPanelId == _web.PanelId && p.SystemIndex == 1)).Id;

            var answer = await _web.Send(HttpMethod.Post, "/api/IxroViamands/ArmPartition", new { PartitionIds = new[] { partition1 }, State = "Away" });

            // The answer lists each partition id that succeeded under "success".
            Assert.Equal(partition1, (int)answer["success"]![0]!);
            // The bridge gets the integration id, the system index (1, not the database id) and
            // the state's name.
            await BridgeFixture.Until(() => _web.Received.Contains(("ArmPartitionAsync", $"{AlarmWebFixture.IntegrationId} 1 Away")));
        }

        [Fact]
        public async Task TheDoorChimeCommandSendsItsStateToThePanelsBridge()
        {
            int partition1 = await Partition(1);

            // The state travels by name, and the bridge receives "Activate" for partition index 1.
            var answer = await _web.Send(HttpMethod.Post, "/api/IxroViamands/SetDoorChimeState", new { PartitionIds = new[] { partition1 }, State = "Activate" });

            Assert.Equal(partition1, (int)answer["success"]![0]!);
            await BridgeFixture.Until(() => _web.Received.Contains(("SetDoorChimeStateAsync", $"{AlarmWebFixture.IntegrationId} 1 Activate")));
        }

        [Fact]
        public async Task AMessageGoesToTheBridgeOfThePanelWithThatIntegrationId()
        {
            // The route carries the integration id and the text; it is the integration id that
            // picks the bridge.
            await _web.Send(HttpMethod.Post, $"/api/IxroViamands/sendmessage/{AlarmWebFixture.IntegrationId}/hello");

            await BridgeFixture.Until(() => _web.Received.Contains(("SendMessage", "hello")));
            // An integration id no panel has yields 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _web.Client.PostAsync("/api/IxroViamands/sendmessage/ABC/hello", null)).StatusCode);
        }

        [Fact]
        public async Task ResettingDuressClearsOnlyTheDuressSourceOfThePartitionsStatus()
        {
            int partition2 = await Partition(2);
            // As the bridge reports a partition in duress and fire alarm.
            await _web.Bridge.InvokeAsync<bool>("UpdatePartitionStatus", Guid.NewGuid(), Guid.Empty, _web.PanelId, _web.PartitionId, AlarmWebFixture.IntegrationId,
                new { PartitionIndex = 2, States = new Dictionary<string, string> { ["AlarmSource"] = "Duress, Fire" } });

            // The partition is named by its database id, and the bridge receives its system index
            // 2.
            await _web.Send(HttpMethod.Post, "/api/IxroViamands/ResetDuress", new { PartitionIds = new[] { partition2 } });

            await BridgeFixture.Until(() => _web.Received.Contains(("ResetDuress", $"{AlarmWebFixture.IntegrationId} 2")));
            // The tracker's child for the partition is keyed by system index 2 under the panel's
            // entry in tenant Guid.Empty.
            var status = _web.Factory.Services.GetRequiredService<IStatusTracker>().Get(Guid.Empty, StatusEntityCategory.AlarmPanel, _web.PanelId)
                .GetOrAddChild(_web.Factory.Services.GetRequiredService<IStatusTracker>(), StatusEntityCategory.AlarmPartition, 2, "RENBELIX") as AlarmPartitionStatusEntity;
            // With "Duress, Fire" reported, only Fire is left after the reset.
            Assert.Equal(AlarmSource.Fire, status!.AlarmSource);
        }

        [Fact]
        public async Task AnAutomationPlansDisarmActionDisarmsThePartitionThroughItsBridge()
        {
            int partition1 = await Partition(1);
            using (var db = await _web.Db())
            {
                // The $$ raw string keeps single braces as JSON text, and only {{partition1}} is
                // replaced.
                var plan = new ActionPlan { Name = "Open up", CustomerId = _web.CustomerId, PartitionId = _web.PartitionId, PlanType = ActionPlanType.Trigger,
                    Contents = $$"""{ "Action": { "_Type": "Disarm", "Parameters": { "AlarmPartitionId": {{partition1}} } } }""" };
                db.ActionPlans.Add(plan);
                // The plan is saved first so its id exists for the trigger that points to it.
                await db.SaveChangesAsync();
                db.ActionPlanTriggers.Add(new ActionPlanTrigger
                {
                    Name = "Open up", TriggerType = ACETriggerType.Web, WebRoute = "hooks/openup", WebMethod = HttpRequestType.POST, WebAuthType = WebAuthType.None,
                    ActionPlanId = plan.Id, CustomerId = plan.CustomerId, PartitionId = plan.PartitionId, Logging = ACELogLevel.Info,
                });
                await db.SaveChangesAsync();
            }

            // A fresh client with no cookie, since the trigger's WebAuthType is None.
            var call = await _web.Factory.CreateClient().PostAsync("/hooks/openup", new StringContent(""));

            Assert.True(call.IsSuccessStatusCode, await call.Content.ReadAsStringAsync());
            await BridgeFixture.Until(() => _web.Received.Contains(("DisarmPartitionAsync", $"{AlarmWebFixture.IntegrationId} 1")));
        }

        [Fact]
        public async Task AccessGrantedAtADoorLinkedToAnArmedPartitionDisarmsIt()
        {
            // The new site sits in the fixture's partition, so its door and the alarm panel share
            // that partition.
            int siteId = (int)(await _web.Send(HttpMethod.Post, "/api/Sites", new { Name = "Depot", TimeZone = "UTC", _web.PartitionId }))["id"]!;
            var panel = await _web.Client.PostAsync("/api/Panels", Backend.Tests.HardwareConfiguration.PanelsTests.TwoDoorPanel(siteId, "0012F3000031"));
            Assert.True(panel.IsSuccessStatusCode, await panel.Content.ReadAsStringAsync());
            // The first door the new panel created is the one linked below.
            int doorId, partition2 = await Partition(2), panelId = (int)JsonNode.Parse(await panel.Content.ReadAsStringAsync())!["id"]!;
            using (var db = await _web.Db())
                doorId = (await db.AllDoors.FirstAsync(d => d.ParentPanelId == panelId)).Id;
            // The door is linked to alarm partition 2 through its AlarmPartitionId property, given
            // as text.
            await _web.Send(HttpMethod.Put, $"/api/Doors/{doorId}", new { Properties = new[] { new { Name = "AlarmPartitionId", Value = partition2.ToString() } } });
            // As the bridge reports its panel online and partition 2 armed.
            await _web.Bridge.InvokeAsync("UpdatePanelStatus", Guid.NewGuid(), Guid.Empty, _web.PanelId, _web.PartitionId, AlarmWebFixture.IntegrationId, new Dictionary<string, string> { ["Connection"] = "Online" });
            // Partition 2 is reported armed Away, so access at the linked door has something to
            // disarm.
            await _web.Bridge.InvokeAsync<bool>("UpdatePartitionStatus", Guid.NewGuid(), Guid.Empty, _web.PanelId, _web.PartitionId, AlarmWebFixture.IntegrationId,
                new { PartitionIndex = 2, States = new Dictionary<string, string> { ["Armed"] = "Away" } });
            var linking = _web.Factory.Services.GetRequiredService<IAlarmLinking>();

            // An access event stamped a minute ago is not acted on, while one stamped now is.
            Assert.False(await linking.OnAccessGranted(Guid.Empty, doorId, new PanelEvent(null, DateTimeOffset.Now.AddMinutes(-1), 1, default, 0)));
            Assert.True(await linking.OnAccessGranted(Guid.Empty, doorId, new PanelEvent(null, DateTimeOffset.Now, 1, default, 0)));

            await BridgeFixture.Until(() => _web.Received.Contains(("DisarmPartitionAsync", $"{AlarmWebFixture.IntegrationId} 2")));
        }

        private async Task<int> Partition(int index)
        {
            using var db = await _web.Db();
            // Maps a system index on the fixture's panel to the partition's database id.
            return (await db.AlarmPartitions.SingleAsync(p => p.AlarmPanelId == _web.PanelId && p.SystemIndex == index)).Id;
        }

        [Fact]
        public async Task AZoneAlarmFromTheBridgeIsStoredAsANotificationOfItsZoneAndAcknowledged()
        {
            // A rule that stores zone-alarm notifications of the fixture's partition in the
            // database sink.
            await _web.Send(HttpMethod.Post, "/api/NotificationRules", new
            {
                _web.PartitionId, DestinationSinkId = "database", Accept = true, NotificationTypesCSV = "ALARM_ZONE_ALARM_STATE",
            });
            var eventId = Guid.NewGuid();
            // As the bridge's event emitter sends a buffered zone notification (the zone by its index on the panel).
            await _web.Bridge.InvokeAsync("ProcessEvent", eventId, Guid.Empty, _web.PartitionId, _web.CustomerId, AlarmWebFixture.IntegrationId, new AlarmEvent
            {
                UTCTime = DateTime.UtcNow, StateId = "ALARM_ZONE_ALARM_STATE", StateVal = "IN_ALARM:Burglary", AlarmPanelId = _web.PanelId, AlarmZoneId = 3,
            });

            // The acknowledgement can arrive before the notification is stored, so storage is
            // polled separately.
            await BridgeFixture.Until(() => _web.Received.Contains(("SendAck", eventId.ToString())));
            StoredNotification stored = null;
            await BridgeFixture.Until(() =>
            {
                // The predicate is synchronous, so the context is fetched by blocking on the task.
                using var db = _web.Db().GetAwaiter().GetResult();
                stored = db.StoredNotifications.Include(n => n.AlarmZoneNotification).ThenInclude(z => z.Zone)
                    .SingleOrDefault(n => n.StateType == "ALARM_ZONE_ALARM_STATE");
                // Done only once the stored notification is linked to a zone.
                return stored?.AlarmZoneNotification?.Zone != null;
            });
            // "Burglary" was sent, and the stored value is compared without regard to case.
            Assert.Equal("IN_ALARM:BURGLARY", stored.StateVal, ignoreCase: true);
            // AlarmZoneId 3 was a system index on the panel, and it resolves to the zone with
            // index 3, which is in partition 2.
            Assert.Equal(3, (int)stored.AlarmZoneNotification.Zone.SystemIndex);
        }
    }
}
