/*
 * Exercises the web server's biometric-server integration end to end against a simulated server
 * started in the test process. Each test builds a Web fixture that starts and trusts the simulated
 * server and seeds a customer, partition, security level and administrator. The test then drives
 * the HTTP API with the signed-in cookie and checks both the API results and the simulated
 * server's state. An integrator must be added before Sync, and Sync must run before any per-device
 * call, because devices get their database ids only from Sync. Effects that arrive asynchronously
 * are polled against a time limit.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Biometrics.Common.Status;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Stubs.BioStarStandIn;
using Backend.Tests.Status;

namespace Backend.Tests.Biometrics
{
    /// <summary>
    /// The web server's Suprema BioStar 2 integration (/api/BiometricIntegrators, /api/BiometricDevices,
    /// /api/BiometricDeviceConfig and the biometric part of /api/Users) against the BioStar 2 stand-in.
    /// </summary>
    [Collection("Status metadata")]
    public class BioStarTests
    {
        /// <summary>
        /// The two device ids the simulated server reports; Sync keys its result by them, and the
        /// tests expect them in this sorted order.
        /// </summary>
        private const string Lobby = "541530001", Yard = "544130002";

        /// <summary>
        /// Test fixture that owns the web server, the simulated biometric server and the trust
        /// registration, and releases all three in DisposeAsync.
        /// </summary>
        private sealed class Web : IAsyncDisposable
        {
            private readonly SignedInWebServer _server = new();
            /// <summary>
            /// Holds what Trust returned; disposing it ends that trust, so it is kept for the
            /// fixture's whole life.
            /// </summary>
            private IDisposable _trust = null!;
            public StandInBioStar BioStar { get; private set; } = null!;
            public WebApplicationFactory<App.WebServer.Program> Factory => _server.Factory;
            public HttpClient Client { get; private set; } = null!;
            public int PartitionId { get; private set; }
            public int SecurityLevelId { get; private set; }

            /// <summary>A customer, its partition, a security level, the signed-in administrator (id 1) and a BioStar 2 stand-in.</summary>
            public static async Task<Web> Start()
            {
                var web = new Web();
                // Started with the username and password that AddIntegrator sends by default, so
                // only an explicitly different password is refused.
                web.BioStar = await StandInBioStar.Start(0, "admin", "Secret#2024");
                web._trust = web.BioStar.Trust();
                using (var db = await web.Db())
                {
                    // The customer goes through InTrial before it is added, with the server
                    // address and port set here.
                    var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer("Customer", "", null, null, null) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
                    var partition = new Partition("Main") { Customer = customer };
                    var level = new SecurityLevel { Name = "Normal", Customer = customer };
                    db.AddRange(partition, level, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                    await db.SaveChangesAsync();
                    (web.PartitionId, web.SecurityLevelId) = (partition.Id, level.Id);
                }
                web.Client = web.Factory.CreateClient();
                // Every request carries the web server's session cookie, so the API treats each
                // call as signed in.
                web.Client.DefaultRequestHeaders.Add("Cookie", web._server.Cookie);
                return web;
            }

            /// <summary>
            /// Each call opens a new context for the tenant keyed by Guid.Empty, which the caller
            /// disposes; tests open a fresh one to see rows written since.
            /// </summary>
            public async Task<MainDatabaseContext> Db() =>
                (await Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

            /// <summary>
            /// On any status other than 200 the test fails with the response body as its message;
            /// otherwise the body is parsed as JSON.
            /// </summary>
            public async Task<JToken> Ok(Task<HttpResponseMessage> sent)
            {
                var response = await sent;
                var body = await response.Content.ReadAsStringAsync();
                Assert.True(response.StatusCode == HttpStatusCode.OK, body);
                return JToken.Parse(body);
            }

            /// <summary>The BioStar 2 server added as the administrator adds it.</summary>
            public async Task<int> AddIntegrator(string password = "Secret#2024") => (int)(await Ok(Client.PostAsync("/api/BiometricIntegrators", Json(new JObject
            {
                ["Name"] = "BioStar", ["PartitionId"] = PartitionId, ["IntegratorType"] = "Suprema", ["Address"] = BioStar.Address,
                ["Username"] = "admin", ["Password"] = password, ["IntegratorFlags"] = 0,
            }))))["id"]!;

            /// <summary>The integrator's devices synchronized: their ids in the database by their BioStar ids.</summary>
            public async Task<Dictionary<string, int>> Sync(int integratorId)
            {
                // Each result pairs the device's remote deviceId with its new database id, and the
                // map is keyed by the remote id.
                var synced = await Ok(Client.PostAsync($"/api/BiometricIntegrators/{integratorId}/Sync", null));
                return synced["results"]!.ToDictionary(d => (string)d["deviceId"]!, d => (int)d["id"]!);
            }

            /// <summary>
            /// Releases the client and web server first, then ends the trust and stops the
            /// simulated server; the null checks allow a partly built fixture.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                Client?.Dispose();
                await _server.DisposeAsync();
                _trust?.Dispose();
                if (BioStar != null)
                    await BioStar.DisposeAsync();
            }
        }

        /// <summary>
        /// Serializes a JToken as a UTF-8 JSON request body.
        /// </summary>
        private static StringContent Json(JToken body) => new(body.ToString(), Encoding.UTF8, "application/json");

        /// <summary>Waits up to 60 s for a condition that an asynchronous event brings.</summary>
        private static async Task Eventually(Func<bool> condition, string what)
        {
            // Polls every 100 ms; after 600 failed checks, waited reaches 60 000 and the assert
            // fails with the given message.
            for (var waited = 0; !condition(); waited += 100)
            {
                Assert.True(waited < 60_000, what);
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task AnAddedServerSignsInAndItsDevicesAreSyncedWithTheirStatus()
        {
            await using var web = await Web.Start();
            var integratorId = await web.AddIntegrator();

            var devices = await web.Sync(integratorId);

            // Sync brings in exactly these two devices, and the lobby device is stored with its
            // name, its model and the integrator's partition.
            Assert.Equal(new[] { Lobby, Yard }, devices.Keys.Order());
            using (var db = await web.Db())
            {
                var lobby = await db.BiometricDevices.SingleAsync(d => d.Id == devices[Lobby]);
                Assert.Equal(("BioStation 3 Lobby", "BioStation 3", web.PartitionId), (lobby.Name, lobby.Model, lobby.PartitionId));
            }
            // The integrator's status endpoint reports both devices online.
            var status = await web.Ok(web.Client.GetAsync($"/api/BiometricIntegrators/{integratorId}/Devices/Status"));
            Assert.Equal(new[] { "Online", "Online" }, status.Select(d => (string)d["status"]!));
            // The event feed: each device's status as it changes.
            var tracker = web.Factory.Services.GetRequiredService<IStatusTracker>();
            // Finds the device's status entity under the integrator in the tracker, by numeric
            // device id; the result is null until the event feed has reported that device.
            BiometricReaderConnectionStatus? Connection(string deviceId) =>
                (tracker.GetChild(Guid.Empty, StatusEntityCategory.BiometricIntegrator, integratorId, StatusEntityCategory.BiometricReader, int.Parse(deviceId)) as BiometricReaderStatusEntity)?.Connection;
            // The feed reports asynchronously, so the tracker is polled instead of read once.
            await Eventually(() => Connection(Lobby) == BiometricReaderConnectionStatus.Online, "the lobby device reported online");
            // A status change made on the simulated server has to reach the tracker through the
            // feed.
            await web.BioStar.SetStatus(Yard, "Offline");
            await Eventually(() => Connection(Yard) == BiometricReaderConnectionStatus.Offline, "the yard device reported offline");
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedAtSignIn()
        {
            await using var web = await Web.Start();
            // Adding the integrator with a password the server refuses still succeeds; the failure
            // shows only at Sync, when the server is signed into.
            var integratorId = await web.AddIntegrator("wrong");

            var refused = await web.Client.PostAsync($"/api/BiometricIntegrators/{integratorId}/Sync", null);

            // A refused sign-in answers 400 with a synchronization message and stores no devices.
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("device synchronization", await refused.Content.ReadAsStringAsync());
            using var db = await web.Db();
            Assert.Empty(await db.BiometricDevices.ToListAsync());
        }

        [Fact]
        public async Task AFaceAndAFingerScannedAtADeviceComeBackAsTemplates()
        {
            await using var web = await Web.Start();
            var devices = await web.Sync(await web.AddIntegrator());
            var face = Encoding.UTF8.GetBytes("Ann's face");
            var finger = Encoding.UTF8.GetBytes("Ann's right index");

            // The sample is presented before the scan request; the scan returns the template that
            // TemplateOf derives from that sample.
            web.BioStar.Present(Lobby, "face", face);
            var scannedFace = await web.Ok(web.Client.GetAsync($"/api/BiometricDevices/{devices[Lobby]}/ScanFace"));
            web.BioStar.Present(Lobby, "finger", finger);
            var scannedFinger = await web.Ok(web.Client.GetAsync($"/api/BiometricDevices/{devices[Lobby]}/ScanFingerPrint"));
            // Nothing was presented at the yard device, so its scan answers 422.
            var notPresented = await web.Client.GetAsync($"/api/BiometricDevices/{devices[Yard]}/ScanFace");

            Assert.Equal(StandInBioStar.TemplateOf(face), (string)scannedFace["credentials"]!["faces"]![0]!["templates"]![0]!["template_ex"]!);
            Assert.Equal(StandInBioStar.TemplateOf(finger), (string)scannedFinger["FingerprintTemplate"]!["template0"]!);
            Assert.Equal(422, (int)notPresented.StatusCode);
        }

        [Fact]
        public async Task AUserWithABiometricCardAndFaceIsEnrolledOnTheServerAndRemovedWithTheUser()
        {
            await using var web = await Web.Start();
            var integratorId = await web.AddIntegrator();
            // The template derived from a face sample, sent as both face templates of the new
            // user.
            var template = StandInBioStar.TemplateOf(Encoding.UTF8.GetBytes("Ann's face"));

            // A single user-creation request with a biometric card and templates also enrols the
            // user on the biometric server.
            var added = await web.Ok(web.Client.PostAsync("/api/Users", Json(new JObject
            {
                ["FirstName"] = "Ann", ["LastName"] = "Lee", ["SecurityLevelId"] = web.SecurityLevelId, ["Partitions"] = new JArray(web.PartitionId),
                ["BiometricIntegrationId"] = integratorId,
                ["Cards"] = new JArray(new JObject { ["SiteCode"] = 12, ["CardNumber"] = 3456, ["CredentialType"] = "BiometricCredential" }),
                ["BiometricTemplates"] = new JArray(new JObject { ["Image"] = "aW1hZ2U=", ["FaceTemplate"] = template, ["FaceTemplate2"] = template }),
            })));
            var userId = (int)added["id"]!;

            using (var db = await web.Db())
            {
                // Exactly one face credential row links the new user to its remote user id and
                // card id.
                var credential = await db.SupremaCredentials.SingleAsync();
                Assert.Equal((userId, ProtectorNet.Db.SupremaCredentialType.Face), (credential.userId!.Value, credential.CredentialType));
                var enrolled = web.BioStar.User(credential.BioStarUserId)!;
                Assert.Equal("Ann Lee", (string)enrolled["name"]!);
                Assert.Equal(credential.BioStarCardId, (string)enrolled["cards"]![0]!["id"]!);
                Assert.Equal(template, (string)enrolled["credentials"]!["visualFaces"]![0]!["templates"]![0]!["template_ex"]!);
            }

            // Deleting the user removes the enrolled user and its card from the simulated server,
            // and the local credential rows too.
            await web.Ok(web.Client.DeleteAsync($"/api/Users/{userId}"));

            Assert.Equal((0, 0), (web.BioStar.UserCount, web.BioStar.CardCount));
            using (var db = await web.Db())
                Assert.Empty(await db.SupremaCredentials.ToListAsync());
        }

        [Fact]
        public async Task ADeviceConfigurationIsReadAndWritten()
        {
            await using var web = await Web.Start();
            var devices = await web.Sync(await web.AddIntegrator());

            var config = await web.Ok(web.Client.GetAsync($"/api/BiometricDeviceConfig/{devices[Lobby]}"));
            Assert.Equal(("BioStation 3 Lobby", "BioStation 3"), ((string)config["name"]!, (string)config["settings"]!["DeviceType"]!));

            // The write names the device by its remote id and sends only display settings; the
            // server's stored volume confirms the write arrived.
            await web.Ok(web.Client.PutAsync($"/api/BiometricDeviceConfig/{devices[Lobby]}", Json(new JObject
            {
                ["DeviceId"] = Lobby, ["Name"] = "BioStation 3 Lobby",
                ["Settings"] = new JObject { ["Display"] = new JObject { ["language"] = "1", ["volume"] = "30" } },
            })));

            Assert.Equal("30", (string)web.BioStar.Device(Lobby)["display"]!["volume"]!);
        }

        [Fact]
        public async Task AConfigurationJobConfiguresEveryDeviceOfTheServer()
        {
            await using var web = await Web.Start();
            var integratorId = await web.AddIntegrator();
            var devices = await web.Sync(integratorId);

            // The job runs in the background; its reply gives the number of devices it will
            // configure.
            var started = await web.Ok(web.Client.PostAsync($"/api/BiometriAllDeviceConfig/{integratorId}", null));

            Assert.Equal(2, (int)started["total"]!);
            // Counts devices whose LastUpdated is set, which the test takes as configured; a new
            // context on each call sees the job's writes.
            async Task<bool> Configured()
            {
                using var db = await web.Db();
                return await db.BiometricDevices.CountAsync(d => d.LastUpdated != null) == 2;
            }
            // Polls every 200 ms, for at most 60 s.
            for (var waited = 0; !await Configured(); waited += 200)
            {
                Assert.True(waited < 60_000, "both devices configured");
                await Task.Delay(200);
            }
            // After the job, the two devices hold different wiegand_in_out values, and the yard
            // device has a trigger action whose output device is itself.
            Assert.Equal(("2", "1"), ((string)web.BioStar.Device(Lobby)["wiegand"]!["wiegand_in_out"]!, (string)web.BioStar.Device(Yard)["wiegand"]!["wiegand_in_out"]!));
            Assert.Equal(int.Parse(Yard), (int)web.BioStar.Device(Yard)["trigger_actions"]![0]!["output_device_id"]!["id"]!);
        }
    }
}
