/*
 * Integration tests that drive the Dorma lockset integration through the web app's HTTP API and
 * its hosted workers, against a StandInEplexCloud and an MQTT broker started on fixed local ports
 * for each test. Each test builds a Web, which starts the broker, then the cloud on top of it,
 * then a test host with the E-Plex feature flag switched on and the integration's hosted services
 * added. It then seeds a trial customer with a partition, site and administrator and hands out a
 * client carrying a sign-in cookie. Tests call the API, then check the cloud's state through
 * StandInEplexCloud and the database through fresh contexts from Db(). Until polls wherever a
 * worker or an MQTT message finishes the work. Some steps resolve services from the host directly
 * (site link step, door sync, status handler, config apply processor), so they can run against
 * rows seeded straight into the database.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;
using ProtectorNet.Lockset.IntegrationEngine.CoreSync;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;
using ProtectorNet.Lockset.IntegrationWorker.Commands;
using ProtectorNet.Lockset.IntegrationWorker.Hosting;
using ProtectorNet.Lockset.IntegrationWorker.Status;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Stubs.EplexCloudStandIn;
using Backend.Tests.Status;

namespace Backend.Tests.Locksets
{
    /// <summary>
    /// dormakaba E-Plex through the lockset integration controllers and workers, against the E-Plex cloud stand-in and
    /// Debian's mosquitto with TLS (stubs/EplexCloudStandIn), in a vendor build that has E-Plex.
    /// </summary>
    [Collection("Status metadata")]
    public class EplexTests
    {
        /// <summary>
        /// Every test binds the broker and the cloud to these same ports, so two Web instances must
        /// never be alive at once; xUnit runs the tests of one class one after another, which keeps
        /// each test's Start after the previous test's DisposeAsync.
        /// </summary>
        private const int BrokerPort = 12033, CloudPort = 12034;

        /// <summary>The main vendor build with E-Plex switched on.</summary>
        private sealed class EplexVendor : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// Adds the EPlex bit to whatever flags the base vendor build already sets, without
            /// clearing any of them.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.EPlex;
        }

        /// <summary>
        /// Owns everything one test needs: the signed-in server, broker, cloud, factory and client.
        /// Start fills it in, and DisposeAsync releases it in the reverse order.
        /// </summary>
        private sealed class Web : IAsyncDisposable
        {
            private readonly SignedInWebServer _server = new();
            /// <summary>
            /// These are set only inside Start, so their null! initial values can survive into
            /// DisposeAsync if Start throws partway; that is why disposal checks for null.
            /// </summary>
            private MosquittoBroker _broker = null!;
            public StandInEplexCloud Cloud { get; private set; } = null!;
            public WebApplicationFactory<App.WebServer.Program> Factory { get; private set; } = null!;
            public HttpClient Client { get; private set; } = null!;
            /// <summary>
            /// Filled from the seeded rows only after SaveChangesAsync has assigned their database
            /// ids. AddConfig and the tests send them to the API.
            /// </summary>
            public int CustomerId, PartitionId, SiteId;

            /// <summary>The vendor's features and, as the start adds them for a build with E-Plex, the lockset integration's hosts.</summary>
            private static void UseEplexVendor(IServiceCollection services)
            {
                var vendor = new EplexVendor();
                var features = new ConfigurationBuilder();
                vendor.GenerateFeatureConfig(features);
                services.AddSingleton<IVendorFeatures>(vendor);
                services.AddSingleton<IFeatureDefinitionProvider>(new ConfigurationFeatureDefinitionProvider(features.Build()));
                // Registered through a factory so the hosted service is the same singleton
                // instance that other code resolves. GetRequiredService throws when the host
                // starts if StatusPollingService is not registered.
                services.AddHostedService(sp => sp.GetRequiredService<StatusPollingService>());
                services.AddHostedService<WorkflowWorkerHost>();
                services.AddHostedService<LocksetJobWorkerHost2>();
                // Same pattern as StatusPollingService: the bootstrapper that runs as a hosted
                // service is the registered singleton, not a second instance.
                services.AddHostedService(sp => sp.GetRequiredService<LocksetIntegrationBootstrapper>());
            }

            /// <summary>A customer in its trial with a partition and a site, the signed-in administrator, the cloud and its broker.</summary>
            public static async Task<Web> Start()
            {
                // The order matters. The cloud is given the running broker, so the broker starts
                // first, and the database is seeded through the factory's services, so the factory
                // must exist before the seeding.
                var web = new Web();
                // A folder only its owner reads (as under umask 077): the broker, dropped to its own user, must still read its certificates.
                var certs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eplex-test-" + Guid.NewGuid().ToString("N")[..8]), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                // Uses the folder created just above for the broker's certificates on BrokerPort.
                // A failure here leaves the other fields null, which DisposeAsync tolerates.
                web._broker = MosquittoBroker.Start(certs.FullName, BrokerPort);
                // The cloud accepts only this client id and secret. AddConfig sends "eplex-secret"
                // by default, so AddConfig("wrong-secret") and later connection changes get the
                // cloud's 401.
                web.Cloud = await StandInEplexCloud.Start(CloudPort, "eplex-client", "eplex-secret", web._broker);
                // ConfigureTestServices runs after the app's own registrations. The singletons
                // added by UseEplexVendor are registered last, so they are the ones
                // GetRequiredService returns.
                web.Factory = web._server.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(UseEplexVendor));
                using (var db = await web.Db())
                {
                    // InTrial puts the customer in its trial. The trial licence is what later
                    // makes AddDoor answer 400, because it allows no locksets.
                    var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                    var partition = new Partition("Main") { Customer = customer };
                    var site = new Site("HQ", null, "UTC") { Customer = customer, Partition = partition };
                    // Adding the site also adds the customer and partition reachable through its
                    // navigation properties. Together with the administrator, one SaveChangesAsync
                    // inserts all four rows and assigns their ids.
                    db.AddRange(site, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                    await db.SaveChangesAsync();
                    (web.CustomerId, web.PartitionId, web.SiteId) = (customer.Id, partition.Id, site.Id);
                }
                // The client is created only after seeding, and every request from it carries the
                // system administrator's sign-in cookie.
                web.Client = web.Factory.CreateClient();
                web.Client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(web.Factory, SignedInWebServer.SysAdmin()));
                return web;
            }

            /// <summary>
            /// Each call returns a new context that the caller must dispose. Tests open a fresh one
            /// after each action, so they read the committed state rather than entities tracked by
            /// an earlier context.
            /// </summary>
            public async Task<MainDatabaseContext> Db() =>
                (await Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

            /// <summary>An E-Plex config of the site, pointing at the stand-in cloud and its broker.</summary>
            public Task<HttpResponseMessage> AddConfig(string secret = "eplex-secret") =>
                Client.PostAsync("/api/lockset-integration/configs/init-config", Json(new JObject
                {
                    ["IntegrationKey"] = "Dorma", ["CustomerId"] = CustomerId, ["SiteId"] = SiteId, ["PartitionId"] = PartitionId,
                    ["Name"] = "E-Plex", ["ExternalSiteName"] = "HQ",
                    ["ConfigJson"] = new JObject
                    {
                        ["baseUrl"] = Cloud.Address, ["clientId"] = "eplex-client", ["clientSecret"] = secret,
                        ["mqttHost"] = "127.0.0.1", ["mqttPort"] = BrokerPort,
                    }.ToString(),
                }));

            /// <summary>
            /// Client, then factory (which stops the hosted workers), then server, then cloud, then
            /// broker last, because the cloud was started on the broker. The null checks cover a
            /// Start that failed before setting a field.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                Client?.Dispose();
                if (Factory != null) await Factory.DisposeAsync();
                await _server.DisposeAsync();
                if (Cloud != null) await Cloud.DisposeAsync();
                _broker?.Dispose();
            }
        }

        /// <summary>Waits (60 s at most) until the condition holds.</summary>
        private static async Task Until(Func<Task<bool>> condition, string what)
        {
            // Polls every 200 ms for at most 300 tries, so about 60 s plus the time the conditions
            // take. It then evaluates the condition once more, so the assert reports the latest
            // state with the given message.
            for (var i = 0; i < 300 && !await condition(); i++) await Task.Delay(200);
            Assert.True(await condition(), what);
        }

        /// <summary>An E-Plex config with a gateway holding a lock on the cloud, the gateway listed and added as a panel (its events taken from then on).</summary>
        private static async Task<(string Site, int ConfigId, string Gateway, string Lock)> ConfigWithAGatewayAndALock(Web web)
        {
            // Creates the config, whose response carries the external site id the cloud made and
            // the integration config id.
            var made = await Ok(web.AddConfig());
            var site = (string)made["externalSiteId"]!;
            var gateway = (Guid)(await web.Cloud.AddGatewayAsync(Guid.Parse(site), null))["Id"]!;
            var theLock = (Guid)web.Cloud.AddLock(gateway)["Id"]!;
            // The site's gateway listing is requested before AddAsPanel, as the other tests also
            // do; only its 200 status is checked here.
            await Ok(web.Client.GetAsync($"/api/LocksetIntegration/Dorma/Gateways/{site}"));
            await Ok(web.Client.PostAsync($"/api/LocksetIntegration/Dorma/Gateways/{site}/{gateway}/AddAsPanel", null));
            // Ids come back as strings because routes and cloud lookups use them in that form.
            return (site, (int)made["integrationConfigId"]!, gateway.ToString(), theLock.ToString());
        }

        /// <summary>
        /// Wraps a JSON token as a UTF-8 request body with the application/json content type.
        /// </summary>
        private static StringContent Json(JToken body) => new(body.ToString(), Encoding.UTF8, "application/json");

        /// <summary>
        /// Fails with the numeric status code and the body in the message when the response is not
        /// 200; otherwise parses the body, which must then be JSON or JToken.Parse throws.
        /// </summary>
        private static async Task<JToken> Ok(Task<HttpResponseMessage> sent)
        {
            var response = await sent;
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{(int)response.StatusCode} {body}");
            return JToken.Parse(body);
        }

        [Fact]
        public async Task AnEplexConfigMakesItsSiteOnTheCloud()
        {
            await using var web = await Web.Start();
            var made = await Ok(web.AddConfig());
            var siteId = Guid.Parse((string)made["externalSiteId"]!);
            // The site id returned by the API must match a site that now exists on the cloud.
            Assert.Contains(web.Cloud.Sites, s => (Guid)s!["Id"]! == siteId);
            using var db = await web.Db();
            var config = db.LocksetIntegrationConfigs.Single(c => c.Id == (int)made["integrationConfigId"]!);
            // Compares the three fields as one tuple, so a failure shows all of them at once.
            Assert.Equal((siteId.ToString(), web.SiteId, true), (config.ExternalSiteId, config.SiteId, config.IsEnabled));
            Assert.DoesNotContain("eplex-secret", config.ConfigJson);

            // The site link step records a site id on the config and makes no site on the cloud.
            var linked = Guid.NewGuid().ToString();
            // Runs the site link step by hand, with a fresh id in ExternalSiteId, to check that it
            // links to an existing site rather than creating one.
            using (var scope = web.Factory.Services.CreateScope())
            {
                var ctx = scope.ServiceProvider.GetRequiredService<ILocksetIntegrationContextFactory>().CreateForInitConfig(scope.ServiceProvider, IntegrationKey.From("Dorma"));
                (ctx.CustomerId, ctx.SiteId, ctx.PartitionId, ctx.IntegrationConfigId, ctx.ExternalSiteId) = (web.CustomerId, web.SiteId, web.PartitionId, config.Id, linked);
                ctx.ConfigJson = scope.ServiceProvider.GetRequiredService<ProtectorNet.Lockset.Abstract.Configuration.LocksetConfigJsonCrypto>().Decrypt(config.ConfigJson);
                // Success alone is checked here; the two asserts below check the step's effects on
                // the cloud and the database.
                Assert.True((await scope.ServiceProvider.GetRequiredService<UpsertExternalSiteLinkStep>().ExecuteAsync(ctx, default)).Success);
            }
            // Still only the site made by AddConfig, so the step created no second site on the
            // cloud.
            Assert.Single(web.Cloud.Sites);
            // A new context is opened so the read sees the step's saved change, not the config
            // entity loaded earlier.
            using (var after = await web.Db())
                Assert.Equal(linked, after.LocksetIntegrationConfigs.Single(c => c.Id == config.Id).ExternalSiteId);
        }

        [Fact]
        public async Task BadClientCredentialsRefuseTheConfig()
        {
            await using var web = await Web.Start();
            // AddConfig is sent raw rather than through Ok, because a non-200 answer is expected
            // here.
            var response = await web.AddConfig("wrong-secret");
            var body = await response.Content.ReadAsStringAsync();
            Assert.NotEqual(HttpStatusCode.OK, response.StatusCode);
            // The cloud's 401 for the wrong secret is expected to reach the API response body.
            Assert.Contains("401", body);
            // A refused config leaves no site behind on the cloud.
            Assert.Empty(web.Cloud.Sites);
        }

        [Fact]
        public async Task TwoGatewaysWithThreeLocksAreSyncedTheirStatusArrivesOverMqttAndTheTrialRefusesALockAsADoor()
        {
            await using var web = await Web.Start();
            var made = await Ok(web.AddConfig());
            var (site, configId) = ((string)made["externalSiteId"]!, (int)made["integrationConfigId"]!);
            var first = await web.Cloud.AddGatewayAsync(Guid.Parse(site), null);
            var second = await web.Cloud.AddGatewayAsync(Guid.Parse(site), null);
            var gateway = ((Guid)first["Id"]!).ToString();
            // Only the first lock of the first gateway is kept. The other two locks give three
            // locks over two gateways, which the gateway count below does not depend on.
            var frontLock = ((Guid)web.Cloud.AddLock((Guid)first["Id"]!)["Id"]!).ToString();
            web.Cloud.AddLock((Guid)first["Id"]!);
            web.Cloud.AddLock((Guid)second["Id"]!);

            var gateways = await Ok(web.Client.GetAsync($"/api/LocksetIntegration/Dorma/Gateways/{site}"));
            // The listing must report both gateways; the message shows the whole body on failure.
            Assert.True(2 == (int)gateways["totalRecords"]!, gateways.ToString());
            // Makes the first gateway a panel; from then on the MQTT status published just below
            // is expected to be picked up for it.
            await Ok(web.Client.PostAsync($"/api/LocksetIntegration/Dorma/Gateways/{site}/{gateway}/AddAsPanel", null));
            // The gateway reports itself online over MQTT; the event pipeline keeps it in the status store.
            await web.Cloud.PublishAsync($"Gateway/{gateway}/Status", new System.Text.Json.Nodes.JsonObject { ["Online"] = true });
            var store = web.Factory.Services.GetRequiredService<LocksetIntegrationStatusStore>();
            // Waits for the gateway under its upper-case id, with the same 300 × 200 ms limit as
            // Until, because the status arrives asynchronously from the broker.
            for (var i = 0; i < 300 && store.GetGateway(Guid.Empty, ProtectorNet.Lockset.Abstract.IntegrationKey.From("Dorma"), gateway.ToUpperInvariant()) is null; i++)
                await Task.Delay(200);
            // A missing entry gives null, which Assert.True treats as failure, so this checks both
            // that the gateway is known and that it is online.
            Assert.True(store.GetGateway(Guid.Empty, ProtectorNet.Lockset.Abstract.IntegrationKey.From("Dorma"), gateway.ToUpperInvariant())?.IsOnline);
            var locks = await Ok(web.Client.GetAsync($"/api/LocksetIntegration/Dorma/{configId}/Gateways/{gateway}/Locksets"));
            Assert.True(locks.ToString().Contains(frontLock), locks.ToString());

            // Sent raw, because the trial customer's licence is expected to refuse the door.
            var door = await web.Client.PostAsync($"/api/LocksetIntegration/Dorma/{configId}/Gateway/{gateway}/Locks/{frontLock}/AddDoor", null);
            // The trial licence holds no locksets (the licence stays in force).
            Assert.Equal(HttpStatusCode.BadRequest, door.StatusCode);
            Assert.Contains("License does not allow the installation of additional locksets", await door.Content.ReadAsStringAsync());

            // A lock already linked to a door is synced into that door: the door is renamed and the lock keeps its one door link.
            int doorId, deviceId;
            using (var db = await web.Db())
            {
                // Loads the seeded customer, partition and site into this context, so the new door
                // graph attaches to existing rows instead of inserting duplicates.
                var customer = db.Customers.Single(c => c.Id == web.CustomerId);
                var partition = db.Partitions.Single(p => p.Id == web.PartitionId);
                var hq = db.Sites.Single(s => s.Id == web.SiteId);
                var area = new Area("Outside", 0) { Site = hq, Partition = partition };
                // A door with its parent panel, security level, time zones and one area used as
                // both inside and outside, enough for the door to be saved.
                var coreDoor = new Door
                {
                    Name = "Front door", ParentPanel = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = hq },
                    IndexOnPanel = 0, Customer = customer, SecurityLevel = new SecurityLevel { Name = "Normal", Customer = customer },
                    DoorTimeZone = new DoorTimeZone("Always") { Partition = partition }, HolidayTimeZoneGroup = new HolidayDoorGroup("Holidays") { Partition = partition },
                    InsideArea = area, OutsideArea = area
                };
                // A lockset row on the config under the first gateway, with a made-up external id
                // that the snapshot below refers to.
                var device = new LocksetIntegrationDevice { IntegrationConfigId = configId, EntityType = "Lockset", ExternalEntityId = "synced-lock", ParentExternalEntityId = gateway, Status = "Active", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                db.AddRange(coreDoor, device);
                // First save, so coreDoor.Id and device.Id exist before the link row that needs
                // both is created.
                await db.SaveChangesAsync();
                db.Add(new LocksetIntegrationDeviceLink { IntegrationDeviceId = device.Id, LocalEntityType = "Door", LocalEntityId = coreDoor.Id, LinkedAt = DateTime.UtcNow });
                await db.SaveChangesAsync();
                (doorId, deviceId) = (coreDoor.Id, device.Id);
            }
            // UpsertFromLocksetAsync must return the id of the door already linked to the lockset,
            // instead of making a new door.
            using (var scope = web.Factory.Services.CreateScope())
                Assert.Equal(doorId, await scope.ServiceProvider.GetRequiredService<CoreDoorSyncService>().UpsertFromLocksetAsync(Guid.Empty, IntegrationKey.From("Dorma"),
                    new LocksetSnapshot { GatewayExternalId = new(gateway), LocksetExternalId = new("synced-lock"), Name = "Lobby lock", Online = true }, default));
            using (var db = await web.Db())
            {
                // The door now carries the snapshot's name.
                Assert.Equal("Lobby lock", db.Doors.Single(d => d.Id == doorId).Name);
                // Exactly one link remains for the device, so the sync reused the existing link
                // rather than adding a second one.
                var link = Assert.Single(db.LocksetIntegrationDeviceLinks.Where(l => l.IntegrationDeviceId == deviceId).ToList());
                Assert.Equal(("Door", doorId), (link.LocalEntityType, link.LocalEntityId));
            }

            // A gateway panel whose gateway device row is gone is tracked as a panel of its own id.
            int panelId;
            using (var db = await web.Db())
            {
                // The panel id is read from the gateway table row. Only device rows are marked
                // deleted below, so the gateway table row itself stays.
                panelId = db.LocksetIntegrationGateways.Single(g => g.ExternalDeviceId == gateway).Id;
                foreach (var row in db.LocksetIntegrationDevices.Where(d => d.ExternalEntityId == gateway && d.EntityType == "Gateway"))
                    row.DeletedOn = DateTime.UtcNow;
                await db.SaveChangesAsync();
            }
            // The panel's status entry is removed first, so the assert at the end can only pass if
            // the handler re-creates it.
            var tracker = web.Factory.Services.GetRequiredService<IStatusTracker>();
            tracker.RemoveStatusEntity(Guid.Empty, StatusEntityCategory.Panel, panelId);
            // Picks the handler by its type name among all registered canonical event handlers.
            // Single throws if none or more than one carries that name.
            using (var scope = web.Factory.Services.CreateScope())
                await scope.ServiceProvider.GetServices<ICanonicalEventHandler>().Single(h => h.GetType().Name == "StatusTrackerEventHandler").HandleAsync(new CanonicalEvent
                {
                    TenantId = Guid.Empty, IntegrationKey = IntegrationKey.From("Dorma"), Type = CanonicalEventType.DeviceStatusChanged, EventName = "device.online",
                    Severity = CanonicalSeverity.Info, EntityType = CanonicalEntityType.Gateway, OccurredAt = DateTime.UtcNow, GatewayExternalId = gateway,
                }, default);
            // The handler found the panel through the gateway table and tracked it under panelId,
            // even though the gateway's device row is gone.
            Assert.Equal(panelId, tracker.Get(Guid.Empty, StatusEntityCategory.Panel, panelId)?.EntityId);
        }

        [Fact]
        public async Task ALocksSettingsAreSentToItByTheJobWorkerAndAGatewayWithNoLockDoorsHasNothingToConfigure()
        {
            await using var web = await Web.Start();
            var (_, configId, gateway, theLock) = await ConfigWithAGatewayAndALock(web);
            // Each setting has a distinct value, so the checks below on UnlockTime and
            // DoorHeldOpenTime show which values the lock received.
            var settings = new JObject { ["FunctionType"] = 1, ["UnlockTime"] = 7, ["TamperCount"] = 9, ["ShuntTimer"] = 90, ["ManualPassageDuration"] = 24, ["DoorHeldOpenTime"] = 30 };

            var started = await Ok(web.Client.PutAsync($"/api/LocksetIntegration/Dorma/{configId}/Locksets/{theLock}/Settings", Json(settings)));
            // A job id of 0 would mean no job was started for the change.
            var jobId = (int)started["jobId"]!;
            Assert.NotEqual(0, jobId);
            // The job worker sends the settings asynchronously, so the test polls the cloud's copy
            // of the lock; a lock without settings reads as null and keeps the loop waiting.
            await Until(async () => (int?)web.Cloud.Lock(Guid.Parse(theLock))["Settings"]?["UnlockTime"] == 7, "the lock was not sent its settings");
            Assert.Equal(30, (int)web.Cloud.Lock(Guid.Parse(theLock))["Settings"]!["DoorHeldOpenTime"]!);
            // The lock reports the transfer done over MQTT; the job closes.
            await Until(async () => { using var db = await web.Db(); return db.LocksetIntegrationJobs.Single(j => j.Id == jobId).Status == "Done"; },
                "the settings job did not close");
            // The confirmed settings are kept as the lock's: the same settings again make no job.
            Assert.True((bool)(await Ok(web.Client.PutAsync($"/api/LocksetIntegration/Dorma/{configId}/Locksets/{theLock}/Settings", Json(settings))))["unchanged"]!);

            // Configuring a gateway sends its lock doors' configuration; the trial holds no lock doors, so none is queued.
            var configure = await Ok(web.Client.PostAsync($"/api/lockset-integrations/Dorma/gateways/{gateway}/configure", Json(new JObject { ["IntegrationConfigId"] = configId })));
            // Configuring a gateway that has no lock doors queues no request, so the response
            // reports external request id 0. The two asserts before it check that the settings job
            // closed as Done and that repeating the same settings answers unchanged.
            Assert.Equal(0, (int)configure["externalRequestId"]!);

            // An item that fails by an exception is the job's last one: the job closes as Failed.
            var job = new LocksetIntegrationJob { IntegrationConfigId = configId, LocksetExternalId = theLock, Status = "Running", TriggeredAt = DateTime.UtcNow, CreatedAt = DateTime.UtcNow };
            using (var db = await web.Db())
            {
                db.Add(job);
                // Saved on its own, so job.Id exists before the item that refers to it is built.
                await db.SaveChangesAsync();
            }
            var item = new LocksetIntegrationJobItem { LocksetJobId = job.Id, LocksetExternalId = theLock, RecordType = "Settings", Operation = "Update", Status = "Running", CreatedAt = DateTime.UtcNow };
            using (var db = await web.Db())
            {
                db.Add(item);
                await db.SaveChangesAsync();
            }
            // The plan carries the integration key "Other" instead of Dorma. The processor is
            // expected to throw an InvalidOperationException or a type derived from it, which
            // ThrowsAnyAsync accepts.
            using (var scope = web.Factory.Services.CreateScope())
                await Assert.ThrowsAnyAsync<InvalidOperationException>(() => scope.ServiceProvider.GetRequiredService<IConfigApplyProcessor>().ExecuteAsync(
                    new ConfigApplyPlan(Guid.Empty, 0, configId, IntegrationKey.From("Other"), gateway, theLock, job.Id, item.Id, "", "{}"), default));
            // Even though the processor threw, it must have saved both rows as Failed, because the
            // item was the job's last one.
            using (var db = await web.Db())
                Assert.Equal(("Failed", "Failed"), (db.LocksetIntegrationJobItems.Single(i => i.Id == item.Id).Status, db.LocksetIntegrationJobs.Single(j => j.Id == job.Id).Status));
        }

        [Fact]
        public async Task FirmwareIsUploadedToTheCloudAppliedToAGatewayAndDeleted()
        {
            await using var web = await Web.Start();
            var (_, configId, gateway, _) = await ConfigWithAGatewayAndALock(web);
            var firmware = $"/api/LocksetIntegration/Dorma/{configId}/Gateways/{gateway}/Firmware";
            // Builds a multipart body with one three-byte part in the form field "file", under the
            // given file name.
            MultipartFormDataContent File(string name) => new() { { new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", name } };

            // A .bin file name is refused with 400; only the .enc2 upload below is accepted.
            var refused = await web.Client.PostAsync(firmware, File("gateway-2.1.bin"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            var uploaded = await Ok(web.Client.PostAsync(firmware, File("gateway-2.1.enc2")));
            // The version is the file name without its extension: "gateway-2.1.enc2" gives
            // "gateway-2.1".
            Assert.Equal("gateway-2.1", (string)uploaded["version"]!);
            var id = (string)uploaded["id"]!;
            Assert.Contains(id, (await Ok(web.Client.GetAsync(firmware))).ToString());

            // Applying sends the firmware to the gateway, whose FirmwareId on the cloud then
            // equals the uploaded id.
            await Ok(web.Client.PostAsync($"{firmware}/{id}/Apply", null));
            Assert.Equal(id, (string)web.Cloud.Gateway(Guid.Parse(gateway))["FirmwareId"]!);
            Assert.Equal("Stored", (string)(await Ok(web.Client.GetAsync($"{firmware}/Status")))["status"]!);

            // After deletion the id no longer appears in the firmware listing.
            await Ok(web.Client.DeleteAsync($"{firmware}/{id}"));
            Assert.DoesNotContain(id, (await Ok(web.Client.GetAsync(firmware))).ToString());
        }

        [Fact]
        public async Task ALockAGatewayAndTheSiteAreDeletedOnTheCloudAndTheirRecordsWithThem()
        {
            await using var web = await Web.Start();
            var (site, configId, gateway, theLock) = await ConfigWithAGatewayAndALock(web);
            // A second gateway with its own lock, so the deletions can be shown to hit only their
            // target until the whole site goes.
            var other = (Guid)(await web.Cloud.AddGatewayAsync(Guid.Parse(site), null))["Id"]!;
            var otherLock = (Guid)web.Cloud.AddLock(other)["Id"]!;
            // Lists the gateways again so the second gateway is listed before any deletion.
            await Ok(web.Client.GetAsync($"/api/LocksetIntegration/Dorma/Gateways/{site}"));

            // Deleting a lockset removes the lock from the cloud.
            await Ok(web.Client.DeleteAsync($"/api/LocksetIntegration/Dorma/{configId}/Gateway/{gateway}/Locksets/{theLock}"));
            Assert.Null(web.Cloud.Lock(Guid.Parse(theLock)));

            // The gateway recipe: its locks, the gateway on the cloud, then its records here.
            await Ok(web.Client.DeleteAsync($"/api/lockset-integrations/Dorma/configs/{configId}/gateways/{gateway}"));
            // The gateway is gone from the cloud and the other gateway remains, so the deletion
            // was limited to its target.
            Assert.Null(web.Cloud.Gateway(Guid.Parse(gateway)));
            Assert.NotNull(web.Cloud.Gateway(other));
            // The gateway's record is kept but marked deleted, not removed.
            using (var db = await web.Db())
                Assert.NotNull(db.LocksetIntegrationGateways.Single(g => g.ExternalDeviceId == gateway).DeletedOn);

            // The site recipe: the remaining gateways and their locks, the records, then the site.
            await Ok(web.Client.DeleteAsync($"/api/lockset-integrations/Dorma/configs/{configId}"));
            Assert.Empty(web.Cloud.Sites);
            Assert.Null(web.Cloud.Gateway(other));
            Assert.Null(web.Cloud.Lock(otherLock));
            using (var db = await web.Db())
            {
                // The config row stays but is disabled, and every gateway row of the config
                // carries a deletion time.
                Assert.False(db.LocksetIntegrationConfigs.Single(c => c.Id == configId).IsEnabled);
                Assert.All(db.LocksetIntegrationGateways.Where(g => g.IntegrationConfigId == configId), g => Assert.NotNull(g.DeletedOn));
            }
        }

        [Fact]
        public async Task AGatewaysTimeZoneAndJoinModeAreSetOnTheCloudAndAGatewayTheCloudDoesNotKnowIsAnsweredBadGateway()
        {
            await using var web = await Web.Start();
            var (_, configId, gateway, _) = await ConfigWithAGatewayAndALock(web);
            var routes = $"/api/LocksetIntegration/Dorma/{configId}/Gateways";

            // Besides the cloud gateway, the new time zone is also written to the local site.
            var zone = await Ok(web.Client.PutAsync($"{routes}/{gateway}/Timezone", Json(new JObject { ["TimeZoneId"] = "Eastern Standard Time" })));
            Assert.True((bool)zone["gatewayUpdated"]!);
            Assert.Equal("Eastern Standard Time", (string)web.Cloud.Gateway(Guid.Parse(gateway))["TimeZoneInformation_ID"]!);
            using (var db = await web.Db())
                Assert.Equal("Eastern Standard Time", db.Sites.Single(s => s.Id == web.SiteId).TimeZone);

            // The Minutes value is sent with both calls. The asserts check only the cloud
            // gateway's JoinOn flag, which turns true and then false.
            await Ok(web.Client.PostAsync($"{routes}/{gateway}/JoinOn", Json(new JObject { ["Minutes"] = 5 })));
            Assert.True((bool)web.Cloud.Gateway(Guid.Parse(gateway))["JoinOn"]!);
            await Ok(web.Client.PostAsync($"{routes}/{gateway}/JoinOff", Json(new JObject { ["Minutes"] = 0 })));
            Assert.False((bool)web.Cloud.Gateway(Guid.Parse(gateway))["JoinOn"]!);

            // A random gateway id the cloud does not know is answered 502, not 404.
            var unknown = await web.Client.PostAsync($"{routes}/{Guid.NewGuid()}/JoinOn", Json(new JObject { ["Minutes"] = 5 }));
            Assert.Equal(HttpStatusCode.BadGateway, unknown.StatusCode);
        }

        [Fact]
        public async Task TheConfigIsRenamedAndItsConnectionChangedAndAWrongSecretGivesTheCloudsRefusal()
        {
            await using var web = await Web.Start();
            var (site, configId, gateway, _) = await ConfigWithAGatewayAndALock(web);
            var config = $"/api/lockset-integrations/Dorma/configs/{configId}";
            var joinOn = $"/api/LocksetIntegration/Dorma/{configId}/Gateways/{gateway}/JoinOn";

            // The new name must show up in the list of configs for the Dorma key.
            await Ok(web.Client.PutAsync($"{config}/name", Json(new JObject { ["Name"] = "E-Plex HQ" })));
            Assert.Contains("E-Plex HQ", (await Ok(web.Client.GetAsync("/api/lockset-integrations/by-integration-key/Dorma"))).ToString());

            // A wrong secret is accepted when saved (the call returns 200); the cloud refuses it
            // only on the next call that uses it. The port is sent as a string.
            await Ok(web.Client.PutAsync($"{config}/connection", Json(new JObject { ["ClientSecret"] = "wrong-secret", ["MqttPort"] = BrokerPort.ToString() })));
            // Reading the config back shows the client secret masked as "****".
            Assert.Equal("****", (string)JObject.Parse((string)(await Ok(web.Client.GetAsync($"/api/LocksetIntegrationConfig/Dorma/{site}")))["result"]!["configJson"]!)["clientSecret"]!);
            // With the wrong secret, the cloud's 401 comes back to the caller as a 502 whose body
            // contains "401".
            var refused = await web.Client.PostAsync(joinOn, Json(new JObject { ["Minutes"] = 5 }));
            Assert.Equal(HttpStatusCode.BadGateway, refused.StatusCode);
            Assert.Contains("401", await refused.Content.ReadAsStringAsync());

            // Putting the right secret back restores access, so the JoinOn call below succeeds and
            // sets the flag on the cloud.
            await Ok(web.Client.PutAsync($"{config}/connection", Json(new JObject { ["ClientSecret"] = "eplex-secret" })));
            await Ok(web.Client.PostAsync(joinOn, Json(new JObject { ["Minutes"] = 5 })));
            Assert.True((bool)web.Cloud.Gateway(Guid.Parse(gateway))["JoinOn"]!);
        }
    }
}
