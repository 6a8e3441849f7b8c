using System.Net;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

namespace Backend.Tests.Status
{
    /// <summary>
    /// /api/Status: the devices of the tenant's database with their live state from the status
    /// tracker and the panels logged in to the communication server.
    /// </summary>
    [Collection("Status metadata")]
    public class StatusServiceTests
    {
        [Fact]
        public async Task ALoggedInPanelIsListedOnlineAndOfflineOnceItLeaves()
        {
            await using var web = new SignedInWebServer();
            var (lobby, _, _) = await AddPanels(web.Factory.Services);
            var panels = web.Factory.Services.GetRequiredService<IPanelStateManager>();
            var session = LoggedInPanel.Create("001122334455");
            await panels.AddConnection(session);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var listed = await Results(client, "/api/Status/Panels");
            // The vendor build has no alarm panels (VendorFeatureFlags.RENBELIX), so Hall is not listed.
            Assert.DoesNotContain(listed, e => (int)e["category"]! == (int)StatusEntityCategory.AlarmPanel);
            Assert.Equal(2, listed.Count);
            var panel = listed.Single(e => (int)e["id"]! == lobby);
            Assert.True((bool)panel["online"]!);
            Assert.Equal(nameof(PanelEntityType.PRSDoor), (string)panel["type"]!);
            Assert.Equal("001122334455", (string)panel["statusId"]!);
            Assert.False((bool)listed.Single(e => (int)e["id"]! != lobby)["online"]!);

            await panels.RemoveConnection(session, default);
            panel = (await Results(client, "/api/Status/Panels")).Single(e => (int)e["id"]! == lobby);
            Assert.False((bool)panel["online"]!);
        }

        /// <summary>
        /// The health filter keeps the panels whose live health is the one asked for, the online
        /// filter the panels tracked online; panels group by their own site, and only by site or partition.
        /// </summary>
        [Fact]
        public async Task PanelsAreFilteredByHealthAndOnlineStateAndGroupedBySite()
        {
            await using var web = new SignedInWebServer();
            var services = web.Factory.Services;
            var (lobby, store, _) = await AddPanels(services);
            var tracker = services.GetRequiredService<IStatusTracker>();
            var features = services.GetRequiredService<IDeviceFeatureCache>();
            PanelStatusEntity Track(int id, string mac) => (PanelStatusEntity)tracker.GetOrAdd(Guid.Empty, StatusEntityCategory.Panel, id,
                _ => new PanelStatusEntity(Guid.Empty, (uint)id, mac, PanelEntityType.PRSDoor, 1, 1, new LocalTimeProvider(), features));
            var faulty = Track(lobby, "001122334455");
            faulty.Connection = ConnectionStatus.Online;
            var door = (DoorStatusEntity)faulty.GetOrAddChild(tracker, StatusEntityCategory.Door, 0, DoorEntityType.Managed.ToString());
            door.REX = InputStatus.Short;
            Track(store, "0011223344AA").Connection = ConnectionStatus.Online;
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            int[] Panels(List<JToken> listed) => listed.Select(e => (int)e["id"]!).ToArray();
            Assert.Equal([lobby], Panels(await Results(client, "/api/Status/Panels?Health=Critical")));
            Assert.Equal([store], Panels(await Results(client, "/api/Status/Panels?Health=Healthy")));
            faulty.Connection = ConnectionStatus.Offline;
            Assert.Equal([store], Panels(await Results(client, "/api/Status/Panels?Online=true")));
            Assert.Equal([lobby], Panels(await Results(client, "/api/Status/Panels?Online=false")));

            var sites = (await Results(client, "/api/Status/Panels?GroupBy=Site")).ToDictionary(e => (string)e["name"]!, e => e["nodes"]!.Select(n => (string)n["name"]!));
            Assert.Equal(["Annex", "Site"], sites.Keys);
            Assert.Equal(["Store"], sites["Annex"]);
            Assert.Equal(["Lobby"], sites["Site"]);

            var byDoor = await client.GetAsync("/api/Status/Panels?GroupBy=Door");
            Assert.Equal(HttpStatusCode.BadRequest, byDoor.StatusCode);
        }

        [Fact]
        public async Task TheDefinitionNamesEachTrackedState()
        {
            await using var web = new SignedInWebServer();
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var response = await client.GetAsync("/api/Status/Definition");
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            var states = JArray.Parse(await response.Content.ReadAsStringAsync());

            var connection = states.First(e => (string)e["id"]! == "Connection");
            Assert.False(string.IsNullOrEmpty((string)connection["name"]!));
            Assert.Contains(nameof(ConnectionStatus.Online), ((JObject)connection["values"]!).Properties().Select(p => p.Name));
        }

        [Fact]
        public async Task CameraIntegratorsAreListedWithTheirPartition()
        {
            await using var web = new SignedInWebServer();
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 };
                db.Add(new ThirdPartyCameraIntegrator { Name = "Recorder", IntegratorType = CameraIntegratorType.Hikvision, TimeZone = "UTC",
                    Address = "127.0.0.1", Partition = new Partition("Partition") { Customer = customer } });
                await db.SaveChangesAsync();
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var integrator = Assert.Single(await Results(client, "/api/Status/CameraIntegrators"));
            Assert.Equal("Recorder", (string)integrator["name"]!);
            Assert.Equal("Partition", (string)integrator["partitionName"]!);
            Assert.Equal(nameof(CameraIntegratorType.Hikvision), (string)integrator["type"]!);
            Assert.Empty(await Results(client, "/api/Status/Cameras"));
        }

        private static async Task<List<JToken>> Results(HttpClient client, string url)
        {
            var response = await client.GetAsync(url);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            return JObject.Parse(body)["results"]!.ToList();
        }

        /// <summary>
        /// A door panel (Lobby 001122334455) and an alarm panel (Hall) on site Site, a door panel (Store
        /// 0011223344AA) on site Annex.
        /// </summary>
        private static async Task<(int Lobby, int Store, int Alarm)> AddPanels(IServiceProvider services)
        {
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 };
            var partition = new Partition("Partition") { Customer = customer };
            var site = new Site("Site", null, "UTC") { Customer = customer, Partition = partition };
            var lobby = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = site };
            var annex = new Site("Annex", null, "UTC") { Customer = customer, Partition = partition };
            var store = new DoorPanel { Name = "Store", PanelMacAddress = "0011223344AA", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = annex };
            var alarm = new AlarmPanel { Name = "Hall", Type = AlarmPanelType.RENBELIX, Site = site, IntegrationId = "hall" };
            db.AddRange(lobby, store, alarm);
            await db.SaveChangesAsync();
            return (lobby.Id, store.Id, alarm.Id);
        }
    }

    /// <summary>
    /// A panel session of the tenant logged in under a MAC address; its other members answer the default.
    /// </summary>
    public class LoggedInPanel : DispatchProxy
    {
        private string _mac = "";

        public static IPanelSession Create(string mac)
        {
            var session = DispatchProxy.Create<IPanelSession, LoggedInPanel>();
            ((LoggedInPanel)(object)session)._mac = mac;
            return session;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_MacAddress" => _mac,
            "get_TenantId" => Guid.Empty,
            _ => method.ReturnType == typeof(Task) ? Task.CompletedTask
                : method.ReturnType == typeof(void) ? null
                : method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null
        };
    }
}
