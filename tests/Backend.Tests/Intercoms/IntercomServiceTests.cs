using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Stubs.DoorStationStandIn;
using Backend.Tests.Auth;
using Backend.Tests.DoorControllers;
using Backend.Tests.Status;

namespace Backend.Tests.Intercoms
{
    /// <summary>
    /// The intercom controllers (025 IntercomService) as the web server joins them: the main vendor build has no Intercom
    /// flag and answers 404; a build with the flag and the generic SIP integrator lists that integrator.
    /// </summary>
    [Collection("Status metadata")]
    public class IntercomServiceTests
    {
        /// <summary>
        /// The main vendor build with the Intercom flag, the generic SIP, Bas-IP and Akuvox integrators and the Cameras flag that
        /// accepts a recording server (neither build here has them).
        /// </summary>
        private sealed class IntercomVendor : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// Adds Intercom and Cameras to whatever flags the base vendor build already has, so
            /// every other base flag is kept.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.Intercom | VendorFeatureFlags.Cameras;
            /// <summary>
            /// The order matters: the flag test compares the served list with this sequence element
            /// by element, as integers.
            /// </summary>
            public override IEnumerable<IntercomIntegrationType> IntercomIntegrators =>
                new[] { IntercomIntegrationType.Generic, IntercomIntegrationType.BasIP, IntercomIntegrationType.Akuvox };
        }

        /// <summary>
        /// Derives a factory from the signed-in server whose test services replace both the vendor
        /// features and the feature definition provider with ones built from IntercomVendor, so the
        /// feature flags and the IVendorFeatures the code asks for agree; the base factory keeps
        /// its own vendor.
        /// </summary>
        private static WebApplicationFactory<App.WebServer.Program> WithIntercomVendor(SignedInWebServer web) =>
            web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            {
                var vendor = new IntercomVendor();
                var features = new Microsoft.Extensions.Configuration.ConfigurationBuilder();
                // The vendor writes its feature configuration into the builder, which is built
                // only afterwards, when the provider is created.
                vendor.GenerateFeatureConfig(features);
                s.AddSingleton<IVendorFeatures>(vendor);
                s.AddSingleton<Microsoft.FeatureManagement.IFeatureDefinitionProvider>(new Microsoft.FeatureManagement.ConfigurationFeatureDefinitionProvider(features.Build()));
            }));

        /// <summary>Ann's first run and sign-in under the intercom vendor and a site: the server, her browser and the site.</summary>
        private static async Task<(WebApplicationFactory<App.WebServer.Program> Factory, HttpClient Ann, int Site)> FirstRun(SignedInWebServer web)
        {
            var factory = WithIntercomVendor(web);
            // The cookie container keeps the session cookie from sign-in across later requests,
            // and every request the test server handles is given the loopback address as its
            // remote IP.
            var ann = new HttpClient(new CookieContainerHandler { InnerHandler = factory.Server.CreateHandler(c => c.Connection.RemoteIpAddress = IPAddress.Loopback) })
            {
                BaseAddress = new Uri("http://localhost"),
            };
            // Sign-in follows the first run on the same client, so its cookie is stored for every
            // later call.
            await SignInWebTests.FirstRun(ann);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");
            var site = await ann.PostAsJsonAsync("/api/Sites", new { Name = "East office", TimeZone = "UTC", PartitionId = 1 });
            // Ok asserts that the site creation succeeded before its id is read; a missing id
            // would throw here.
            return (factory, ann, (int)(await Ok(site))["id"]!);
        }

        /// <summary>
        /// Ann's first run, and a recording server row of the Default partition (what accepting a registered recording server
        /// stores; no recording server is connected). Returns her browser, the site and the recording server.
        /// </summary>
        private static async Task<(HttpClient Ann, int Site, int Server)> FirstRunWithARecordingServer(SignedInWebServer web)
        {
            var (factory, ann, site) = await FirstRun(web);
            using var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // Written straight to the database instead of through the API; PartitionId 1 matches
            // the partition the site was created in.
            var server = new RecordingServer { Name = "NVR", IntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType.RecordingServer, TimeZone = "UTC", PartitionId = 1, LastUpdated = DateTime.UtcNow };
            db!.RecordingServers.Add(server);
            // Saving assigns server.Id, which is read only after this call.
            await db.SaveChangesAsync();
            return (ann, site, server.Id);
        }

        private static async Task<JsonNode> Ok(HttpResponseMessage response)
        {
            // The body is read before the assertion so that a failing status reports the server's
            // message.
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body);
            return JsonNode.Parse(body)!;
        }

        /// <summary>
        /// Posts a Generic intercom with no doors or elevators and returns its id; because it goes
        /// through Ok, a refusal fails the calling test.
        /// </summary>
        private static async Task<int> AddGeneric(HttpClient ann, int site, int server, string name, int extension) =>
            (int)(await Ok(await ann.PostAsJsonAsync("/api/Intercoms/Generic", new { Name = name, SiteId = site, RecordingServerId = server, Extension = extension, Doors = Array.Empty<object>(), Elevators = Array.Empty<object>() })))["id"]!;

        private static async Task AssertRefused(HttpResponseMessage response, string message)
        {
            // Only 400 counts as a refusal, and the message is matched as a substring of the raw
            // body, not as a parsed field.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task TheIntercomRoutesFollowTheVendorsIntercomFlag()
        {
            await using var web = new SignedInWebServer();
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Gives the tenant database a customer in trial before the first request is made.
                db!.Customers.Add(SignedInWebServer.InTrial(web.Factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" }));
                await db.SaveChangesAsync();
            }
            var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.CookieOf(SignedInWebServer.SysAdmin()));
            // The cookie is a system administrator's, and the later request differs only in the
            // vendor, so this 404 follows the missing Intercom flag.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Intercoms/AvailableIntegrators")).StatusCode);

            // Builds the same service override as WithIntercomVendor, written inline.
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            {
                var vendor = new IntercomVendor();
                var features = new Microsoft.Extensions.Configuration.ConfigurationBuilder();
                vendor.GenerateFeatureConfig(features);
                s.AddSingleton<IVendorFeatures>(vendor);
                s.AddSingleton<Microsoft.FeatureManagement.IFeatureDefinitionProvider>(new Microsoft.FeatureManagement.ConfigurationFeatureDefinitionProvider(features.Build()));
            }));
            var gated = factory.CreateClient();
            // The cookie is made for the derived factory, since this client talks to that host
            // rather than to web.Factory.
            gated.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            var response = await gated.GetAsync("/api/Intercoms/AvailableIntegrators");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The integrators come wrapped in a value array of enum numbers.
            var value = JsonNode.Parse(await response.Content.ReadAsStringAsync())!["value"]!.AsArray();
            Assert.Equal(new IntercomVendor().IntercomIntegrators.Select(e => (int)e), value.Select(e => (int)e!));
        }
    
        [Fact]
        public async Task AnApartmentRingsAnAdministratorAndAnEmptyForwardListIsRefused()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server) = await FirstRunWithARecordingServer(web);
            var lobby = await AddGeneric(ann, site, server, "Lobby", 100);
            // Builds the same apartment each time, tied to the lobby intercom, and varies only the
            // numbers of its forward list.
            object Flat(object[] numbers) => new { Name = "Flat 1", Unit = "1", Floor = 1, SiteId = site, Intercoms = new[] { lobby }, Users = Array.Empty<int>(),
                ForwardList = new { ForwardStrategy = ForwardStrategy.Sequential, RingDuration = 30, Numbers = numbers } };

            // An empty number list is refused, so an apartment's forward list must ring at least
            // one target.
            await AssertRefused(await ann.PostAsJsonAsync("/api/Apartments", Flat([])), "At least one number must be assigned.");
            // One number that names an administrator instead of a phone number is accepted.
            await Ok(await ann.PostAsJsonAsync("/api/Apartments", Flat([new { Sequence = 1, RingDuration = 20, AdministratorId = 1 }])));
            // Single asserts that creating the apartment made exactly one forward list, whose id
            // is then used to fetch it.
            var list = (int)(await Ok(await ann.GetAsync("/api/ForwardLists")))["results"]!.AsArray().Single()!["id"]!;
            var number = (await Ok(await ann.GetAsync($"/api/ForwardLists/{list}")))["result"]!["numbers"]!.AsArray().Single()!;
            Assert.Equal(1, (int)number["administratorId"]!);
        }

        [Fact]
        public async Task AnIntercomsIntegrationIsListedAndRenamed()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server) = await FirstRunWithARecordingServer(web);
            await AddGeneric(ann, site, server, "Lobby", 100);

            // Adding the first Generic intercom creates its integration; Single fails if there is
            // none or more than one.
            var integration = (int)(await Ok(await ann.GetAsync("/api/IntercomIntegrations")))["results"]!.AsArray().Single()!["id"]!;
            // Updates take a list of name and value properties, here only Name.
            await Ok(await ann.PutAsJsonAsync($"/api/IntercomIntegrations/{integration}", new { Properties = new[] { new { Name = "Name", Value = "Lobby SIP" } } }));
            Assert.Equal("Lobby SIP", (string)(await Ok(await ann.GetAsync($"/api/IntercomIntegrations/{integration}")))["result"]!["name"]!);
            // The models list is checked as raw JSON text for the same model string the
            // door-station search reports.
            Assert.Contains("\"model\":\"X915\"", await ann.GetStringAsync("/api/IntercomIntegrations/Models"));
        }

        [Fact]
        public async Task AnIntercomIsUpdatedButNotOntoAnExtensionInUseNorRebootedOffline()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server) = await FirstRunWithARecordingServer(web);
            var lobby = await AddGeneric(ann, site, server, "Lobby", 100);
            // A second intercom takes extension 101, the value the lobby then tries to move onto.
            await AddGeneric(ann, site, server, "Gate", 101);

            // A property that clashes with nothing is accepted and read back.
            await Ok(await ann.PutAsJsonAsync($"/api/Intercoms/{lobby}", new { Properties = new[] { new { Name = "Description", Value = "Main door" } } }));
            Assert.Equal("Main door", (string)(await Ok(await ann.GetAsync($"/api/Intercoms/{lobby}")))["result"]!["description"]!);
            // Extension values travel as strings; 101 belongs to Gate, so the update is refused.
            await AssertRefused(await ann.PutAsJsonAsync($"/api/Intercoms/{lobby}", new { Properties = new[] { new { Name = "Extension", Value = "101" } } }), "Extension is already in use");
            // The recording server exists only as a database row with nothing connected, so the
            // reboot is refused as offline.
            await AssertRefused(await ann.PostAsync($"/api/Intercoms/{lobby}/Reboot", null), "The Recording Server the intercom belongs to is offline.");
        }

        /// <summary>
        /// Shared payload for the vendor intercom routes: every field but model and address is
        /// fixed, including extension 200.
        /// </summary>
        private static object Device(int site, int server, string model, string address) => new
        {
            Name = "Entrance", IpAddress = address, Username = "admin", Password = "secret", Model = model, SerialNumber = "S1", FirmwareVersion = "1.0",
            MacAddress = "00:11:22:33:44:55", RecordingServerId = server, SiteId = site, Extension = 200, Config = new Dictionary<string, string>(),
            Doors = Array.Empty<object>(), Elevators = Array.Empty<object>(),
        };

        [Fact]
        public async Task ABasIPIntercomTakesItsModelFromTheCatalogue()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server) = await FirstRunWithARecordingServer(web);

            // A model the catalogue lacks is refused before any id is returned.
            await AssertRefused(await ann.PostAsJsonAsync("/api/Intercoms/BasIP", Device(site, server, "nosuch", "10.1.1.5")), "Model not found");
            var id = (int)(await Ok(await ann.PostAsJsonAsync("/api/Intercoms/BasIP", Device(site, server, "aa07fb", "10.1.1.5"))))["id"]!;
            // The interface type was never posted, so ApartmentPanel has to come from the
            // catalogue entry for the model.
            Assert.Equal((int)IntercomInterfaceType.ApartmentPanel, (int)(await Ok(await ann.GetAsync($"/api/Intercoms/{id}")))["result"]!["interfaceType"]!);
        }

        [Fact]
        public async Task AnAkuvoxIntercomIsAddedUnderTheAkuvoxIntegration()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server) = await FirstRunWithARecordingServer(web);

            await Ok(await ann.PostAsJsonAsync("/api/Intercoms/Akuvox", Device(site, server, "X915", "10.1.1.6")));
            // Single shows the intercom brought exactly one integration, and its type follows the
            // route it was posted to.
            var integration = (await Ok(await ann.GetAsync("/api/IntercomIntegrations")))["results"]!.AsArray().Single()!;
            Assert.Equal((int)IntercomIntegrationType.Akuvox, (int)integration["integrationType"]!);
        }

        [Fact]
        public async Task AnUnlockDuringACallNeedsTheCall()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server) = await FirstRunWithARecordingServer(web);
            var lobby = await AddGeneric(ann, site, server, "Lobby", 100);

            // No call was ever started, so any call id, here a fresh Guid, is unknown.
            var door = await ann.PostAsync($"/api/Intercoms/{lobby}/Call/{Guid.NewGuid()}/Door/1", null);
            Assert.Equal(HttpStatusCode.NotFound, door.StatusCode);
            // The 404 body names callId, which sets an unknown call apart from an unknown route.
            Assert.Contains("callId", await door.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotFound, (await ann.PostAsync($"/api/Intercoms/{lobby}/Call/{Guid.NewGuid()}/Elevator/1", null)).StatusCode);
        }

        /// <summary>
        /// Ann's first run with the door-station stand-in accepted as the recording server of her partition and logged in; it plays
        /// an Akuvox door station at 127.0.0.1:12220 (admin, secret).
        /// </summary>
        private static async Task<(HttpClient Ann, int Site, int Server, StandInDoorStation Station)> FirstRunWithADoorStation(SignedInWebServer web)
        {
            var (factory, ann, site) = await FirstRun(web);
            var station = new StandInDoorStation(new Uri(factory.Server.BaseAddress, "rt/recordingHub").ToString(),
                Path.Combine(Path.GetTempPath(), $"door-station-{Guid.NewGuid():N}.key"), factory.Server.CreateHandler) { Address = "http://127.0.0.1:12220", Password = "secret" };
            // Start must succeed before the unknown list is read; otherwise results[0] would not
            // exist.
            Assert.True(await station.Start());
            var unknown = (int)(await Ok(await ann.GetAsync("/api/RecordingServers/Unknown")))["results"]![0]!["id"]!;
            // Accepting the unknown server by its id turns it into a recording server of partition
            // 1, the site's partition.
            var server = (int)(await Ok(await ann.PostAsJsonAsync("/api/RecordingServers", new { Name = "NVR", UnknownServerId = unknown, PartitionId = 1, TimeZone = "UTC",
                CameraDiscoveryMode = 0, Credentials = Array.Empty<object>() })))["id"]!;
            await CommServerTests.WaitFor(() => station.LoggedIn, () => "the door station is logged in");
            return (ann, site, server, station);
        }

        [Fact]
        public async Task ASearchFindsTheDoorStationAtItsAddressWhichIsAddedAndSentToIt()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server, station) = await FirstRunWithADoorStation(web);
            await using var _ = station;
            object Search(string password) => new { RecordingServerId = server, Address = "127.0.0.1:12220", Username = "admin", Password = password, Type = IntercomIntegrationType.Akuvox };

            // The credentials are checked during the search itself, not only when the intercom is
            // added.
            await AssertRefused(await ann.PostAsJsonAsync("/api/IntercomIntegrations/Search", Search("wrong")), "Invalid username or password");
            var found = (await Ok(await ann.PostAsJsonAsync("/api/IntercomIntegrations/Search", Search("secret"))))["results"]!.AsArray().Single()!;
            // The found device reports its model and a config holding its time zone.
            Assert.Equal(("X915", "UTC"), ((string)found["model"]!, (string)found["config"]!["Device.Timezone"]!));
            // Adds the found device with all of its reported fields and config; only the extension
            // varies between calls.
            Task<HttpResponseMessage> Add(int extension) => ann.PostAsJsonAsync("/api/Intercoms/Akuvox", new
            {
                Name = "Entrance", IpAddress = "127.0.0.1:12220", Username = "admin", Password = "secret", Model = (string)found["model"]!, SerialNumber = (string)found["serial"]!,
                FirmwareVersion = (string)found["firmwareVersion"]!, MacAddress = (string)found["macAddress"]!, RecordingServerId = server, SiteId = site, Extension = extension,
                Config = found["config"], Doors = Array.Empty<object>(), Elevators = Array.Empty<object>(),
            });
            var id = (int)(await Ok(await Add(200)))["id"]!;
            await CommServerTests.WaitFor(() => station.Intercoms.ContainsKey(id), () => "the door station has the intercom");
            // The config sent carries Network.IP as the host part of the posted address, without
            // the port.
            Assert.Equal("127.0.0.1", station.Intercoms[id].GetProperty("Config").GetProperty("Network.IP").GetString());
            // A different extension does not help: the same address on the same recording server
            // is refused.
            await AssertRefused(await Add(201), "Intercom with the same address already exists on the Recording Server.");
        }

        [Fact]
        public async Task AnIntercomsRebootAndFactoryResetReachItsDoorStation()
        {
            await using var web = new SignedInWebServer();
            var (ann, site, server, station) = await FirstRunWithADoorStation(web);
            await using var _ = station;
            var lobby = await AddGeneric(ann, site, server, "Lobby", 100);
            await CommServerTests.WaitFor(() => station.Intercoms.ContainsKey(lobby), () => "the door station has the intercom");

            await Ok(await ann.PostAsync($"/api/Intercoms/{lobby}/Reboot", null));
            // Reboots are counted per intercom id, and exactly one is expected.
            await CommServerTests.WaitFor(() => station.Reboots.GetValueOrDefault(lobby) == 1, () => "the door station rebooted the intercom");
            await Ok(await ann.PostAsync($"/api/Intercoms/{lobby}/FactoryReset", null));
            await CommServerTests.WaitFor(() => !station.Intercoms.ContainsKey(lobby), () => "the door station dropped the intercom's config");
        }
    }
}
