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
using ProtectorNet.Lockset.IntegrationWorker.Hosting;
using ProtectorNet.Lockset.IntegrationWorker.Status;
using ProtectorNet.MultiTenant.Database;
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
        private const int BrokerPort = 12075, CloudPort = 12076;

        /// <summary>The main vendor build with E-Plex switched on.</summary>
        private sealed class EplexVendor : VendorSpecific.VendorFeatures
        {
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.EPlex;
        }

        private sealed class Web : IAsyncDisposable
        {
            private readonly SignedInWebServer _server = new();
            private MosquittoBroker _broker = null!;
            public StandInEplexCloud Cloud { get; private set; } = null!;
            public WebApplicationFactory<App.WebServer.Program> Factory { get; private set; } = null!;
            public HttpClient Client { get; private set; } = null!;
            public int CustomerId, PartitionId, SiteId;

            /// <summary>The vendor's features and, as the start adds them for a build with E-Plex, the lockset integration's hosts.</summary>
            private static void UseEplexVendor(IServiceCollection services)
            {
                var vendor = new EplexVendor();
                var features = new ConfigurationBuilder();
                vendor.GenerateFeatureConfig(features);
                services.AddSingleton<IVendorFeatures>(vendor);
                services.AddSingleton<IFeatureDefinitionProvider>(new ConfigurationFeatureDefinitionProvider(features.Build()));
                services.AddHostedService(sp => sp.GetRequiredService<StatusPollingService>());
                services.AddHostedService<WorkflowWorkerHost>();
                services.AddHostedService<LocksetJobWorkerHost2>();
                services.AddHostedService(sp => sp.GetRequiredService<LocksetIntegrationBootstrapper>());
            }

            /// <summary>A customer in its trial with a partition and a site, the signed-in administrator, the cloud and its broker.</summary>
            public static async Task<Web> Start()
            {
                var web = new Web();
                web._broker = MosquittoBroker.Start(Path.Combine(Path.GetTempPath(), "eplex-test-" + Guid.NewGuid().ToString("N")[..8]), BrokerPort);
                web.Cloud = await StandInEplexCloud.Start(CloudPort, "eplex-client", "eplex-secret", web._broker);
                web.Factory = web._server.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(UseEplexVendor));
                using (var db = await web.Db())
                {
                    var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                    var partition = new Partition("Main") { Customer = customer };
                    var site = new Site("HQ", null, "UTC") { Customer = customer, Partition = partition };
                    db.AddRange(site, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                    await db.SaveChangesAsync();
                    (web.CustomerId, web.PartitionId, web.SiteId) = (customer.Id, partition.Id, site.Id);
                }
                web.Client = web.Factory.CreateClient();
                web.Client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(web.Factory, SignedInWebServer.SysAdmin()));
                return web;
            }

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

            public async ValueTask DisposeAsync()
            {
                Client?.Dispose();
                if (Factory != null) await Factory.DisposeAsync();
                await _server.DisposeAsync();
                if (Cloud != null) await Cloud.DisposeAsync();
                _broker?.Dispose();
            }
        }

        private static StringContent Json(JToken body) => new(body.ToString(), Encoding.UTF8, "application/json");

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
            Assert.Contains(web.Cloud.Sites, s => (Guid)s!["Id"]! == siteId);
            using var db = await web.Db();
            var config = db.LocksetIntegrationConfigs.Single(c => c.Id == (int)made["integrationConfigId"]!);
            Assert.Equal((siteId.ToString(), web.SiteId, true), (config.ExternalSiteId, config.SiteId, config.IsEnabled));
            Assert.DoesNotContain("eplex-secret", config.ConfigJson);
        }

        [Fact]
        public async Task BadClientCredentialsRefuseTheConfig()
        {
            await using var web = await Web.Start();
            var response = await web.AddConfig("wrong-secret");
            var body = await response.Content.ReadAsStringAsync();
            Assert.NotEqual(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("401", body);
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
            var frontLock = ((Guid)web.Cloud.AddLock((Guid)first["Id"]!)["Id"]!).ToString();
            web.Cloud.AddLock((Guid)first["Id"]!);
            web.Cloud.AddLock((Guid)second["Id"]!);

            var gateways = await Ok(web.Client.GetAsync($"/api/LocksetIntegration/Dorma/Gateways/{site}"));
            Assert.True(2 == (int)gateways["totalRecords"]!, gateways.ToString());
            await Ok(web.Client.PostAsync($"/api/LocksetIntegration/Dorma/Gateways/{site}/{gateway}/AddAsPanel", null));
            // The gateway reports itself online over MQTT; the event pipeline keeps it in the status store.
            await web.Cloud.PublishAsync($"Gateway/{gateway}/Status", new System.Text.Json.Nodes.JsonObject { ["Online"] = true });
            var store = web.Factory.Services.GetRequiredService<LocksetIntegrationStatusStore>();
            for (var i = 0; i < 300 && store.GetGateway(Guid.Empty, ProtectorNet.Lockset.Abstract.IntegrationKey.From("Dorma"), gateway.ToUpperInvariant()) is null; i++)
                await Task.Delay(200);
            Assert.True(store.GetGateway(Guid.Empty, ProtectorNet.Lockset.Abstract.IntegrationKey.From("Dorma"), gateway.ToUpperInvariant())?.IsOnline);
            var locks = await Ok(web.Client.GetAsync($"/api/LocksetIntegration/Dorma/{configId}/Gateways/{gateway}/Locksets"));
            Assert.True(locks.ToString().Contains(frontLock), locks.ToString());

            var door = await web.Client.PostAsync($"/api/LocksetIntegration/Dorma/{configId}/Gateway/{gateway}/Locks/{frontLock}/AddDoor", null);
            // The trial licence holds no locksets (the licence stays in force).
            Assert.Equal(HttpStatusCode.BadRequest, door.StatusCode);
            Assert.Contains("License does not allow the installation of additional locksets", await door.Content.ReadAsStringAsync());
        }
    }
}
