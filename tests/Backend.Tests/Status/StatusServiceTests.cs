/*
 * Tests the /api/Status endpoints and /api/Inputs/{id}/Status on a fresh test server, signed in as
 * the sysadmin of tenant Guid.Empty. Most tests save devices through AddPanels or through their
 * own entities, then give some of them live state. They do this either by logging a fake panel
 * session into the panel state manager or by registering panel entities, with their door or input
 * children, in the status tracker. Results sends a GET, fails with the response body unless the
 * status is OK, and returns the items of the "results" array. LoggedInPanel is the fake session: a
 * DispatchProxy of IPanelSession that answers only its MAC address and tenant.
 */
using System.Net;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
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
using ProtectorNet.Health.Abstract;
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
            // Only Lobby's id is needed; Store and the Hall alarm panel are there to be listed or
            // left out.
            var (lobby, _, _) = await AddPanels(web.Factory.Services);
            var panels = web.Factory.Services.GetRequiredService<IPanelStateManager>();
            // The session's MAC address is the one Lobby was saved with, and the listing below
            // shows Lobby online with that value as its statusId.
            var session = LoggedInPanel.Create("001122334455");
            // After AddConnection, Lobby reads as online on the next GET.
            await panels.AddConnection(session);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var listed = await Results(client, "/api/Status/Panels");
            // The vendor build has no alarm panels (VendorFeatureFlags.RENBELIX), so Hall is not listed.
            Assert.DoesNotContain(listed, e => (int)e["category"]! == (int)StatusEntityCategory.AlarmPanel);
            // The count of 2 is the two door panels, Lobby and Store.
            Assert.Equal(2, listed.Count);
            var panel = listed.Single(e => (int)e["id"]! == lobby);
            Assert.True((bool)panel["online"]!);
            Assert.Equal(nameof(PanelEntityType.PRSDoor), (string)panel["type"]!);
            Assert.Equal("001122334455", (string)panel["statusId"]!);
            // Store has no session, so it is listed offline.
            Assert.False((bool)listed.Single(e => (int)e["id"]! != lobby)["online"]!);

            // Once the session is removed, the next listing reads Lobby as offline; default is an
            // empty CancellationToken.
            await panels.RemoveConnection(session, default);
            panel = (await Results(client, "/api/Status/Panels")).Single(e => (int)e["id"]! == lobby);
            Assert.False((bool)panel["online"]!);
        }

        /// <summary>
        /// The health filter keeps the panels whose live health is the one asked for (Unknown: those with none), the online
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
            // Track registers a live panel for a saved panel id, with the id cast to uint and the
            // given MAC address, or returns the entity already tracked under that id.
            PanelStatusEntity Track(int id, string mac) => (PanelStatusEntity)tracker.GetOrAdd(Guid.Empty, StatusEntityCategory.Panel, id,
                _ => new PanelStatusEntity(Guid.Empty, (uint)id, mac, PanelEntityType.PRSDoor, 1, 1, new LocalTimeProvider(), features));
            var faulty = Track(lobby, "001122334455");
            faulty.Connection = ConnectionStatus.Online;
            // The door child is created at index 0, with the Managed door type given by its name.
            var door = (DoorStatusEntity)faulty.GetOrAddChild(tracker, StatusEntityCategory.Door, 0, DoorEntityType.Managed.ToString());
            // A shorted REX input on Lobby's door is what makes Lobby Critical in the first filter
            // below.
            door.REX = InputStatus.Short;
            // Store is online with no faulty child, so it is the one Healthy panel.
            Track(store, "0011223344AA").Connection = ConnectionStatus.Online;
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            int[] Panels(List<JToken> listed) => listed.Select(e => (int)e["id"]!).ToArray();
            Assert.Equal([lobby], Panels(await Results(client, "/api/Status/Panels?Health=Critical")));
            Assert.Equal([store], Panels(await Results(client, "/api/Status/Panels?Health=Healthy")));
            // Both door panels now have a live entity, so no panel matches Unknown.
            Assert.Empty(await Results(client, "/api/Status/Panels?Health=Unknown"));
            // Going offline changes only the online filter; the health filters were read before
            // this line.
            faulty.Connection = ConnectionStatus.Offline;
            // With Lobby offline, Online=true keeps only Store and Online=false keeps only Lobby.
            Assert.Equal([store], Panels(await Results(client, "/api/Status/Panels?Online=true")));
            Assert.Equal([lobby], Panels(await Results(client, "/api/Status/Panels?Online=false")));

            // Each group maps to its site name, with its nodes' names; the dictionary keeps the
            // order of the response.
            var sites = (await Results(client, "/api/Status/Panels?GroupBy=Site")).ToDictionary(e => (string)e["name"]!, e => e["nodes"]!.Select(n => (string)n["name"]!));
            // Annex comes first in the response, ahead of Site.
            Assert.Equal(["Annex", "Site"], sites.Keys);
            Assert.Equal(["Store"], sites["Annex"]);
            Assert.Equal(["Lobby"], sites["Site"]);

            // Grouping is accepted only by site or partition, so Door is refused with 400.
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
            // The response body is the failure message, so a server error shows its own text.
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            var states = JArray.Parse(await response.Content.ReadAsStringAsync());

            // First fails if the definition has no Connection entry.
            var connection = states.First(e => (string)e["id"]! == "Connection");
            Assert.False(string.IsNullOrEmpty((string)connection["name"]!));
            // values is an object whose property names are the state's values, Online among them.
            Assert.Contains(nameof(ConnectionStatus.Online), ((JObject)connection["values"]!).Properties().Select(p => p.Name));
        }

        [Fact]
        public async Task CameraIntegratorsAreListedWithTheirPartition()
        {
            await using var web = new SignedInWebServer();
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // The customer is reached only through the partition; the integrator itself has no
                // site.
                var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 };
                db.Add(new ThirdPartyCameraIntegrator { Name = "Recorder", IntegratorType = CameraIntegratorType.Hikvision, TimeZone = "UTC",
                    Address = "127.0.0.1", Partition = new Partition("Partition") { Customer = customer } });
                await db.SaveChangesAsync();
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // The integrator is listed with its partition's name and its type by enum name.
            var integrator = Assert.Single(await Results(client, "/api/Status/CameraIntegrators"));
            Assert.Equal("Recorder", (string)integrator["name"]!);
            Assert.Equal("Partition", (string)integrator["partitionName"]!);
            Assert.Equal(nameof(CameraIntegratorType.Hikvision), (string)integrator["type"]!);
            // No cameras were saved, so the camera list is empty while the integrator list is not.
            Assert.Empty(await Results(client, "/api/Status/Cameras"));
        }

        /// <summary>
        /// /api/Status/Doors lists the doors of the panels with the live states the panel's session keeps for each door
        /// at its index on the panel; ByPanel keeps the doors of one panel.
        /// </summary>
        [Fact]
        public async Task DoorsAreListedWithTheirLiveStates()
        {
            await using var web = new SignedInWebServer();
            var services = web.Factory.Services;
            var (lobby, store, _) = await AddPanels(services);
            using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // The Include calls load the panel's site, partition and customer, so the new door
                // and its area can reuse those rows.
                var panel = await db.Panels.Include(e => e.Site).Include(e => e.Partition).Include(e => e.Customer).SingleAsync(e => e.Id == lobby);
                // One area is used as both the inside and the outside area of the door.
                var area = new Area("Outside", 0) { Site = panel.Site, Partition = panel.Partition };
                // The door's IndexOnPanel is 0, the same index as the live door child added to
                // Lobby below.
                db.Add(new Door
                {
                    Name = "Front", ParentPanel = panel, IndexOnPanel = 0, Customer = panel.Customer, SecurityLevel = new SecurityLevel { Name = "Normal", Customer = panel.Customer },
                    DoorTimeZone = new DoorTimeZone("Always") { Partition = panel.Partition }, HolidayTimeZoneGroup = new HolidayDoorGroup("Holidays") { Partition = panel.Partition },
                    InsideArea = area, OutsideArea = area
                });
                await db.SaveChangesAsync();
            }
            var tracker = services.GetRequiredService<IStatusTracker>();
            // The live panel is keyed by Lobby's id; GetOrAdd returns any entity already tracked
            // under that key.
            var live = tracker.GetOrAdd(Guid.Empty, StatusEntityCategory.Panel, lobby,
                _ => new PanelStatusEntity(Guid.Empty, (uint)lobby, "001122334455", PanelEntityType.PRSDoor, 1, 1, new LocalTimeProvider(), services.GetRequiredService<IDeviceFeatureCache>()));
            ((DoorStatusEntity)live.GetOrAddChild(tracker, StatusEntityCategory.Door, 0, DoorEntityType.Managed.ToString())).REX = InputStatus.Short;
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var door = Assert.Single(await Results(client, "/api/Status/Doors"));
            Assert.Equal("Front", (string)door["name"]!);
            // The status id joins the panel MAC, the category and the index: MAC 001122334455 and
            // door index 0 give "001122334455::Door::0".
            Assert.Equal("001122334455::Door::0", (string)door["statusId"]!);
            // The state key is matched without regard to case, so REX is found whatever casing the
            // serializer gives it.
            Assert.Equal(nameof(InputStatus.Short), (string)((JObject)door["state"]!).GetValue("REX", StringComparison.OrdinalIgnoreCase)!);
            // The shorted REX is what makes the door's health Critical.
            Assert.Equal((int)HealthStatus.Critical, (int)door["health"]!);
            // Front belongs to Lobby, so filtering by Store's id lists no door.
            Assert.Empty(await Results(client, $"/api/Status/Doors/ByPanel/{store}"));
        }

        /// <summary>
        /// /api/Inputs/{id}/Status answers the live state the panel's session keeps for the input at its index on the
        /// panel, and not found for an input with no live state.
        /// </summary>
        [Fact]
        public async Task AnInputsLiveStateIsReadByItsId()
        {
            await using var web = new SignedInWebServer();
            var services = web.Factory.Services;
            DoorPanel panel;
            using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 };
                var partition = new Partition("Partition") { Customer = customer };
                panel = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition,
                    Site = new Site("Site", null, "UTC") { Customer = customer, Partition = partition } };
                // This fills the panel's InputConfigurationItems, which include inputs at index 0
                // and 1 that are used below.
                panel.SetupPRSDoorInputsAndRelays();
                db.Add(panel);
                await db.SaveChangesAsync();
            }
            // The input ids are read after the save, because the save assigns them.
            var sensor = panel.InputConfigurationItems.Single(e => e.IndexOnPanel == 0);
            var other = panel.InputConfigurationItems.Single(e => e.IndexOnPanel == 1);
            var tracker = services.GetRequiredService<IStatusTracker>();
            var features = services.GetRequiredService<IDeviceFeatureCache>();
            // Only input index 0 gets a live child, so the input at index 1 has no live state and
            // is answered with 404.
            var live = tracker.GetOrAdd(Guid.Empty, StatusEntityCategory.Panel, panel.Id,
                _ => new PanelStatusEntity(Guid.Empty, (uint)panel.Id, panel.PanelMacAddress, PanelEntityType.PRSDoor, 1, 1, new LocalTimeProvider(), features));
            ((InputStatusEntity)live.GetOrAddChild(tracker, StatusEntityCategory.Input, 0)).Status = InputStatus.Short;
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var response = await client.GetAsync($"/api/Inputs/{sensor.Id}/Status");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            // The cast gives null when the body has no Status property, and the assertion then
            // fails showing the body.
            Assert.True((int?)JObject.Parse(body).GetValue("Status", StringComparison.OrdinalIgnoreCase) == (int)InputStatus.Short, body);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Inputs/{other.Id}/Status")).StatusCode);
        }

        /// <summary>
        /// Results fails the test on any status other than OK and puts the response body in the
        /// message.
        /// </summary>
        private static async Task<List<JToken>> Results(HttpClient client, string url)
        {
            var response = await client.GetAsync(url);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            // If the body has no "results" property, ToList is called on null and throws.
            return JObject.Parse(body)["results"]!.ToList();
        }

        /// <summary>
        /// A door panel (Lobby 001122334455) and an alarm panel (Hall) on site Site, a door panel (Store
        /// 0011223344AA) on site Annex.
        /// </summary>
        private static async Task<(int Lobby, int Store, int Alarm)> AddPanels(IServiceProvider services)
        {
            // Each call opens its own context for the tenant and disposes it when it returns.
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 };
            var partition = new Partition("Partition") { Customer = customer };
            var site = new Site("Site", null, "UTC") { Customer = customer, Partition = partition };
            // Lobby and Store share a customer and partition but sit on different sites, which the
            // GroupBy=Site test depends on.
            var lobby = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = site };
            var annex = new Site("Annex", null, "UTC") { Customer = customer, Partition = partition };
            var store = new DoorPanel { Name = "Store", PanelMacAddress = "0011223344AA", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = annex };
            // Hall is saved on the same site as Lobby, with an IntegrationId of "hall".
            var alarm = new AlarmPanel { Name = "Hall", Type = AlarmPanelType.RENBELIX, Site = site, IntegrationId = "hall" };
            db.AddRange(lobby, store, alarm);
            await db.SaveChangesAsync();
            // The ids are read after the save, because the save assigns them.
            return (lobby.Id, store.Id, alarm.Id);
        }
    }

    /// <summary>
    /// A panel session of the tenant logged in under a MAC address; its other members answer the default.
    /// </summary>
    public class LoggedInPanel : DispatchProxy
    {
        /// <summary>
        /// _mac stays an empty string until Create sets it.
        /// </summary>
        private string _mac = "";

        public static IPanelSession Create(string mac)
        {
            // DispatchProxy.Create returns an object that implements IPanelSession and derives
            // from LoggedInPanel, so the cast through object reaches the proxy's own field.
            var session = DispatchProxy.Create<IPanelSession, LoggedInPanel>();
            ((LoggedInPanel)(object)session)._mac = mac;
            return session;
        }

        /// <summary>
        /// Property reads arrive as calls to getter methods such as get_MacAddress. Any other
        /// member gets a default by return type: Task gets a completed task, void gets null, a
        /// value type gets its default instance and any other reference type gets null. For
        /// example, a bool member returns false and a Task&lt;T&gt; member returns null.
        /// </summary>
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
