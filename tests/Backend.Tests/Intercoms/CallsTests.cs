/*
 * Exercises intercom calls end to end on a web server whose vendor enables intercoms and cameras,
 * with a comm-server panel from CommServerTests and a StandInDoorStation on the recording hub
 * acting as the recording server. IntercomOnADoorStation builds the setup through the API in
 * order: the panel, then the station accepted as a recording server, then a generic intercom on
 * the panel's first door, then an apartment forwarding to administrator 1. It waits until the
 * station is logged in and holds the apartment's forward list. Tests then drive the station with
 * text commands and observe the outcome through the notification hub, the call log API, the
 * database and, for phone calls, a StandInPortal.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.Stubs.DoorStationStandIn;
using ProtectorNet.Stubs.ObsidianPortalStandIn;
using Backend.Tests.DoorControllers;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.Intercoms
{
    /// <summary>
    /// Intercom calls (055 CallService) through the recording server's hub, with stubs/DoorStationStandIn as the recording server's
    /// door station: a generic intercom on the stand-in panel's door and an apartment forwarding to the administrator.
    /// </summary>
    [Collection("Status metadata")]
    public class CallsTests
    {
        /// <summary>The main vendor build with the Intercom flag, the generic SIP integrator and the Cameras flag that accepts a recording server.</summary>
        private sealed class CallsVendor(VendorFeatureFlags more) : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// Intercom and Cameras are added to the base vendor's flags, together with whatever
            /// the test passes in more, such as Online for the portal test.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.Intercom | VendorFeatureFlags.Cameras | more;
            /// <summary>
            /// Only the generic integrator is offered, the type the Search request in the last test
            /// names.
            /// </summary>
            public override IEnumerable<IntercomIntegrationType> IntercomIntegrators => new[] { IntercomIntegrationType.Generic };
        }

        /// <summary>
        /// Returns a service registration: it registers the vendor and a feature definition
        /// provider built from the vendor's generated configuration, and then runs any extra
        /// registrations the caller gives.
        /// </summary>
        private static Action<IServiceCollection> Vendor(VendorFeatureFlags more, Action<IServiceCollection>? services = null) => s =>
        {
            var vendor = new CallsVendor(more);
            var features = new ConfigurationBuilder();
            // GenerateFeatureConfig fills the builder, which is built once into the provider
            // below, so feature checks follow this vendor's flags.
            vendor.GenerateFeatureConfig(features);
            s.AddSingleton<IVendorFeatures>(vendor);
            s.AddSingleton<Microsoft.FeatureManagement.IFeatureDefinitionProvider>(new Microsoft.FeatureManagement.ConfigurationFeatureDefinitionProvider(features.Build()));
            services?.Invoke(s);
        };

        /// <summary>
        /// Factory and Client are the ones PanelOnItsOwnPort returned, so every later request and
        /// hub connection goes through that factory rather than web.Factory.
        /// </summary>
        private sealed record Setup(WebApplicationFactory<App.WebServer.Program> Factory, HttpClient Client, StandInDoorStation Station,
            int PartitionId, int ServerId, int IntercomId, int PanelId, int Port, int DoorId, int DoorIndex);

        /// <summary>
        /// The panel of CommServerTests, the door station accepted as a recording server of its partition, an intercom (extension 100)
        /// whose tone #1 opens the panel's first door, and an apartment whose extension 101 rings administrator 1 for 30 s.
        /// </summary>
        private static async Task<Setup> IntercomOnADoorStation(SignedInWebServer web, Action<IServiceCollection> services)
        {
            // Reuses the panel setup of CommServerTests, which returns its own factory, client,
            // panel id and port.
            var (factory, client, panelId, port) = await CommServerTests.PanelOnItsOwnPort(web, services);
            int siteId, partitionId, doorId, doorIndex;
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var panel = await db!.Panels.SingleAsync(a => a.Id == panelId);
                // The panel's first door is the one the intercom opens; a null IndexOnPanel is
                // taken as 0.
                var door = await db.Doors.FirstAsync(a => a.ParentPanelId == panelId);
                (siteId, partitionId, doorId, doorIndex) = (panel.SiteId, panel.PartitionId, door.Id, door.IndexOnPanel ?? 0);
            }
            // The station reaches the recording hub through the in-memory test server's handler,
            // with a key file at a new temp path each run.
            var station = new StandInDoorStation(new Uri(factory.Server.BaseAddress, "rt/recordingHub").ToString(),
                Path.Combine(Path.GetTempPath(), $"door-station-{Guid.NewGuid():N}.key"), factory.Server.CreateHandler);
            Assert.True(await station.Start());
            // The connected station shows up as an unknown recording server; Single fails unless
            // there is exactly one, and its id is what accepts it into the partition.
            var unknown = JObject.Parse(await client.GetStringAsync("/api/RecordingServers/Unknown"))["results"]!.Single();
            var serverId = await Id(client.PostAsync("/api/RecordingServers", Json($"{{\"Name\":\"NVR\",\"UnknownServerId\":{unknown["id"]}," +
                $"\"PartitionId\":{partitionId},\"TimeZone\":\"UTC\",\"CameraDiscoveryMode\":0,\"Credentials\":[]}}")));
            // The station must be logged in as the accepted server before the intercom is assigned
            // to it.
            await CommServerTests.WaitFor(() => station.LoggedIn, () => "the door station is logged in");
            // Extension 100 with door code #1 and no unlock delay, so tone #1 sent during a call
            // pulses this door.
            var intercomId = await Id(client.PostAsync("/api/Intercoms/Generic", Json($"{{\"Name\":\"Front gate\",\"Extension\":100,\"RecordingServerId\":{serverId}," +
                $"\"SiteId\":{siteId},\"Doors\":[{{\"Id\":{doorId},\"Code\":\"#1\",\"UnlockDelay\":0}}],\"Elevators\":[]}}")));
            // The apartment's own RingDuration is 0 while its single number rings 30 s; its
            // Extension is sent as a string, unlike the intercom's number.
            await Id(client.PostAsync("/api/Apartments", Json($"{{\"Name\":\"Flat 1\",\"Unit\":\"1\",\"Floor\":1,\"Extension\":\"101\",\"SiteId\":{siteId}," +
                $"\"Intercoms\":[{intercomId}],\"Users\":[],\"ForwardList\":{{\"ForwardStrategy\":{(int)ForwardStrategy.Sequential},\"RingDuration\":0," +
                "\"Numbers\":[{\"Sequence\":1,\"RingDuration\":30,\"AdministratorId\":1}]}}")));
            // The forward list keyed by 101 reaching the station shows the apartment's
            // configuration was pushed, so calls to 101 can be forwarded.
            await CommServerTests.WaitFor(() => station.ForwardLists.ContainsKey("101"), () => "the door station has the apartment's forward list");
            return new(factory, client, station, partitionId, serverId, intercomId, panelId, port, doorId, doorIndex);
        }

        /// <summary>
        /// Awaits the request, fails with the body as the message unless the status is a success,
        /// and returns the response's id field.
        /// </summary>
        private static async Task<int> Id(Task<HttpResponseMessage> request)
        {
            var response = await request;
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body);
            return (int)JObject.Parse(body)["id"]!;
        }

        /// <summary>The administrator's browser on the realtime hub, each of these hub messages (with its argument count) completing its source.</summary>
        private static async Task<HubConnection> AdminBrowser(WebApplicationFactory<App.WebServer.Program> factory, params (string Method, int Arguments, TaskCompletionSource<object?[]> Seen)[] messages)
        {
            // The in-memory server has no real socket, so long polling runs over its handler; the
            // cookie signs the connection in as the system administrator.
            var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                    options.Headers["Cookie"] = SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin());
                })
                .Build();
            foreach (var (method, arguments, seen) in messages)
                hub.On(method, Enumerable.Repeat(typeof(JsonElement), arguments).ToArray(), (args, _) => { seen.TrySetResult(args); return Task.CompletedTask; }, new object());
            // Handlers are registered before StartAsync, so no message sent after the connection
            // starts is missed.
            await hub.StartAsync();
            return hub;
        }

        [Fact]
        public async Task ACallRingsTheAdministratorWhoAnswersOpensTheDoorWithItsToneAndHangsUpIntoTheCallLog()
        {
            await using var web = new SignedInWebServer();
            var s = await IntercomOnADoorStation(web, Vendor(0));
            await using var station = s.Station;
            var log = new StringWriter();
            // Station and panel write to one shared log from their own threads, hence the lock;
            // the log is appended to wait failure messages.
            station.Log = line => { lock (log) log.WriteLine(line); };
            // The panel connects to the port the setup chose, using the AES key from
            // CommServerTests, so the comm server can log it in.
            using var panel = CommServerTests.StandIn(s.Port, s.PanelId, CommServerTests.AesKey, log);
            await panel.ConnectAsync();
            _ = panel.RunAsync();
            await CommServerTests.WaitFor(() => panel.LoggedIn, () => "the panel is logged in\n" + log);

            // A rule accepting INTERCOM_ACCESS_GRANTED into the database sink is what later puts
            // the door's notification into the call log.
            Assert.True((await s.Client.PostAsync("/api/NotificationRules", Json($"{{\"PartitionId\":{s.PartitionId},\"DestinationSinkId\":\"database\"," +
                "\"Accept\":true,\"NotificationTypesCSV\":\"INTERCOM_ACCESS_GRANTED\"}"))).IsSuccessStatusCode);
            // RunContinuationsAsynchronously keeps the test's continuation off the hub's callback
            // thread.
            var ringing = new TaskCompletionSource<object?[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            await using var hub = await AdminBrowser(s.Factory, ("CallRinging", 10, ringing));

            // The intercom calls apartment extension 101, which rings the administrator through
            // the forward list.
            await station.HandleAsync($"call {s.IntercomId} 101");
            var rung = await ringing.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // CallRinging's 10 arguments are read by position: 0 is the call id, 4 the intercom's
            // name and 7 the apartment's name.
            var callId = ((JsonElement)rung[0]!).GetGuid();
            Assert.Equal(station.CallId, callId);
            Assert.Equal("Front gate", ((JsonElement)rung[4]!).GetString());
            Assert.Equal("Flat 1", ((JsonElement)rung[7]!).GetString());

            // Preview and answer both go through the hub with the server id and call id, and each
            // returns the station's session description in reply to the browser's.
            Assert.Equal("v=0 stand-in-preview", await hub.InvokeAsync<string>("PreviewCall", s.ServerId, callId, "v=0 browser"));
            Assert.Equal("v=0 stand-in-answer", await hub.InvokeAsync<string>("AnswerCall", s.ServerId, callId, "v=0 browser"));
            // Call reads this intercom's call log and requires exactly one entry.
            async Task<JToken> Call() => JObject.Parse(await s.Client.GetStringAsync($"/api/Intercoms/{s.IntercomId}/CallLog"))["results"]!.Single();
            // The state is accepted as the number 2 or the name Answered, however the enum is
            // serialized; .Result blocks inside WaitFor's synchronous condition.
            await CommServerTests.WaitFor(() => Call().Result["state"]!.ToString() is "2" or "Answered", () => "the call is answered\n" + log);

            // Tone #1 matches the intercom's door code, so the panel pulses that door at its
            // index.
            await station.HandleAsync("dtmf #1");
            await CommServerTests.WaitFor(() => panel.PulsedDoors.Contains(s.DoorIndex), () => "the door is pulsed\n" + log);
            await station.HandleAsync("hangup");
            // The wait needs both the completed state (6 or Completed) and at least one
            // notification, so the assertions below see the final log.
            await CommServerTests.WaitFor(() => Call().Result["state"]!.ToString() is "6" or "Completed" && Call().Result["notifications"]!.Any(),
                () => "the call log is completed with its notification\n" + Call().Result + log);
            var call = await Call();
            // destinationId 1 is the administrator the forward list rang.
            Assert.Equal("1", call["destinationId"]!.ToString());
            Assert.Equal("Flat 1", call["apartment"]!.ToString());
            var opened = Assert.Single(call["notifications"]!);
            // The single notification is the access grant for the opened door, identified by its
            // database id.
            Assert.Equal(("INTERCOM_ACCESS_GRANTED", s.DoorId), (opened["stateType"]!.ToString(), (int)opened["deviceId"]!));

            // Another intercom's id does not reach this call's log.
            int siteId;
            using (var db = await s.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                siteId = await db!.Intercoms.Where(a => a.Id == s.IntercomId).Select(a => a.SiteId).SingleAsync();
            // A second intercom on the same site and recording server, with no doors.
            var otherId = await Id(s.Client.PostAsync("/api/Intercoms/Generic", Json($"{{\"Name\":\"Back gate\",\"Extension\":102,\"RecordingServerId\":{s.ServerId}," +
                $"\"SiteId\":{siteId},\"Doors\":[],\"Elevators\":[]}}")));
            // Deleting this call's log through the other intercom's route gives NotFound, and the
            // next line shows the log still holds the call.
            Assert.Equal(HttpStatusCode.NotFound, (await s.Client.DeleteAsync($"/api/Intercoms/{otherId}/CallLogs/{callId}")).StatusCode);
            Assert.Equal(callId, (Guid)(await Call())["id"]!);
        }

        [Fact]
        public async Task ADoorOpenedDuringACallKeepsTheCallersSnapshotWithItsNotification()
        {
            await using var web = new SignedInWebServer();
            var s = await IntercomOnADoorStation(web, Vendor(0));
            await using var station = s.Station;
            Assert.True((await s.Client.PostAsync("/api/NotificationRules", Json($"{{\"PartitionId\":{s.PartitionId},\"DestinationSinkId\":\"database\"," +
                "\"Accept\":true,\"NotificationTypesCSV\":\"INTERCOM_ACCESS_GRANTED\"}"))).IsSuccessStatusCode);
            // A Snapshot live camera rule on the same notification type makes the access grant
            // capture the caller's image.
            var rule = await s.Client.PostAsync("/api/LiveCameraRules", Json($"{{\"PartitionId\":{s.PartitionId},\"Type\":\"Snapshot\",\"NotificationTypesCSV\":\"INTERCOM_ACCESS_GRANTED\"}}"));
            Assert.True(rule.IsSuccessStatusCode, await rule.Content.ReadAsStringAsync());

            // The sign-in's privileges, which the snapshot route's partition filter reads (the test's cookie skips the sign-in).
            s.Factory.Services.GetRequiredService<IPrivilegeCache>().AddOrUpdatePrivileges(Guid.Empty, 1, true, [], []);
            // The unlock tone's access notification goes through the camera sink, which asks the door station for the caller's image.
            await station.HandleAsync($"call {s.IntercomId} 100");
            // The call is answered through the station's own commands, with no browser hub
            // involved.
            await station.HandleAsync("answer 1 1");
            await station.HandleAsync("dtmf #1");
            CameraSnapshot? snapshot = null;
            // Stored opens a new context on each poll, so every check sees newly committed
            // snapshots; the snapshot is matched by the intercom's id.
            await CommServerTests.WaitFor(() => (snapshot = Stored(s.Factory, db => db.CameraSnapshots.SingleOrDefault(e => e.IntercomId == s.IntercomId))) != null,
                () => "the caller's snapshot is stored");
            HttpResponseMessage? image = null;
            // The snapshot route is polled until it succeeds, and its body is shown if the wait
            // times out.
            await CommServerTests.WaitFor(() => (image = s.Client.GetAsync($"/api/Reports/{snapshot!.NotificationId}/Snapshots?intercomId={s.IntercomId}").Result).IsSuccessStatusCode,
                () => "the notification's snapshot is served: " + image!.Content.ReadAsStringAsync().Result);
            // The served bytes must equal the image the station produces for this intercom.
            Assert.Equal(StandInDoorStation.Snapshot(s.IntercomId), await image!.Content.ReadAsByteArrayAsync());
            // The snapshot's notification is linked through CallNotification to the call the
            // station placed.
            Assert.Equal(station.CallId, Stored(s.Factory, db => db.StoredNotifications.Where(e => e.UniqueId == snapshot!.NotificationId).Select(e => e.CallNotification.CallId).Single()));
        }

        /// <summary>
        /// Runs a query on a fresh context and blocks on the database lookup, so it can be used
        /// inside WaitFor's synchronous conditions.
        /// </summary>
        private static T? Stored<T>(WebApplicationFactory<App.WebServer.Program> factory, Func<MainDatabaseContext, T> find)
        {
            using var db = factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty).GetAwaiter().GetResult();
            return find(db!);
        }

        [Fact]
        public async Task ACallerWhoHangsUpWhileItRingsStopsTheRingingInTheAdministratorsBrowser()
        {
            await using var web = new SignedInWebServer();
            var s = await IntercomOnADoorStation(web, Vendor(0));
            await using var station = s.Station;
            var (ringing, ended) = (new TaskCompletionSource<object?[]>(TaskCreationOptions.RunContinuationsAsynchronously), new TaskCompletionSource<object?[]>(TaskCreationOptions.RunContinuationsAsynchronously));
            // CallEnd is listened for with 3 arguments, of which 0 is the call id and 2 a boolean.
            await using var hub = await AdminBrowser(s.Factory, ("CallRinging", 10, ringing), ("CallEnd", 3, ended));

            await station.HandleAsync($"call {s.IntercomId} 101");
            await ringing.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // The caller hangs up while the call is still ringing, before anyone answers.
            await station.HandleAsync("hangup");
            var end = await ended.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // The ended call is the station's own, and its third argument is false for this call
            // hung up while it rang.
            Assert.Equal((station.CallId, false), (((JsonElement)end[0]!).GetGuid(), ((JsonElement)end[2]!).GetBoolean()));
        }

        [Fact]
        public async Task ACallRingsAUsersPhoneThroughThePortalUntilItsRingingEnds()
        {
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            // Online joins the vendor flags, and ObsidianConfig points the server at the portal's
            // address.
            var s = await IntercomOnADoorStation(web, Vendor(VendorFeatureFlags.Online,
                services => services.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address })));
            await using var station = s.Station;
            // Store and link come from the server's container, so the wait can read
            // link.Authorized and the finally block can clear the saved key.
            var store = s.Factory.Services.GetRequiredService<LinkCredentialStore>();
            var link = s.Factory.Services.GetRequiredService<ObsidianSignalRClientV2>();
            using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
            try
            {
                // A link key is requested from the portal and posted to the server's ServerLink
                // route, after which the server logs in to the portal.
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                Assert.Equal(HttpStatusCode.OK, (await s.Client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key })).StatusCode);
                await CommServerTests.WaitFor(() => link.Authorized, () => "the server is linked and logged in to the portal");
                // A user whose phone app registered its push token.
                int userId;
                using (var db = await s.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                {
                    var partition = await db!.Partitions.Include(a => a.Customer).FirstAsync();
                    var user = new User(partition.CustomerId, "Bob", "Stone") { SecurityLevel = new SecurityLevel { Name = "Normal", Customer = partition.Customer } };
                    // The user gets a mobile credential card whose push token is what the portal
                    // messages must carry.
                    db.AddRange(new UserPartitions { User = user, Partition = partition }, new Card(partition.CustomerId, 0, 0, 0, CredentialType.MobileCredential)
                    {
                        User = user, MobileCredential = new MobileCredential { DeviceType = "android", PushToken = "phone-token-1", CreatedOn = DateTime.UtcNow }
                    });
                    await db.SaveChangesAsync();
                    userId = user.Id;
                }

                await station.HandleAsync($"call {s.IntercomId} 100");
                // ring and then ringend are sent for the user's id, so the portal should record a
                // call notice followed by an end notice.
                await station.HandleAsync($"ring 3 {userId}");
                await station.HandleAsync($"ringend 3 {userId}");
                // Sent fetches the portal's recorded messages and returns the first one with the
                // given method, or null if none has it.
                async Task<JsonNode?> Sent(string method) => (await portalClient.GetFromJsonAsync<JsonArray>("/standin/messages"))!
                    .FirstOrDefault(m => m!["Method"]!.ToString() == method);
                // The test waits for the end notice, then reads the call notice.
                await CommServerTests.WaitFor(() => Sent("NotifyUserCallEnd").Result != null, () => "the phone is told the ringing ended");
                var call = (await Sent("NotifyUserCall"))!["Args"]![0]!;
                // The call notice carries the station's call id, the user's push token, the
                // intercom's name and its extension 100.
                Assert.Equal((station.CallId.ToString(), "phone-token-1", "Front gate", 100),
                    (call["CallId"]!.ToString(), call["PushToken"]!.ToString(), call["SourceName"]!.ToString(), (int)call["Extension"]!));
                Assert.Equal("phone-token-1", (await Sent("NotifyUserCallEnd"))!["Args"]![0]!["PushToken"]!.ToString());
            }
            finally
            {
                // The saved link key is cleared only when its file exists, so a successful link
                // does not carry over to later tests.
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }

        [Fact]
        public async Task TheConnectionTestRunsItsStepsOnTheDoorStationAndASearchFindsNoneAtAnUnknownAddress()
        {
            await using var web = new SignedInWebServer();
            var s = await IntercomOnADoorStation(web, Vendor(0));
            await using var station = s.Station;
            var plan = JObject.Parse(await s.Client.GetStringAsync($"/api/Intercoms/{s.IntercomId}/ConnectionTest"));
            // The plan lists four steps in this order, compared by their keys.
            Assert.Equal(new[] { "RecordingServer", "IntercomAPI", "IntercomSIP", "BrowserWebRTC" }, plan["steps"]!.Select(e => e["key"]!.ToString()));
            async Task<JObject> Step(string step) => JObject.Parse(await (await s.Client.PostAsync($"/api/Intercoms/{s.IntercomId}/ConnectionTest/{step}", null)).Content.ReadAsStringAsync());
            // The first note of the recording server step reports that the station is connected.
            Assert.Equal("RecordingServerConnected", (await Step("RecordingServer"))["notes"]![0]!["key"]!.ToString());
            var sip = await Step("IntercomSIP");
            // The SIP step returns result 0, and the params of its first note name the intercom's
            // extension 100.
            Assert.Equal(("0", "100"), (sip["result"]!.ToString(), sip["notes"]![0]!["params"]!["extension"]!.ToString()));
            // The browser's offer for the WebRTC step is answered by the station's test session
            // description.
            var offer = await s.Client.PostAsync($"/api/Intercoms/{s.IntercomId}/ConnectionTest/BrowserWebRTC/Offer", Json("{\"Offer\":\"v=0 browser\"}"));
            Assert.StartsWith("v=0 stand-in-test", JObject.Parse(await offer.Content.ReadAsStringAsync())["answer"]!.ToString());
            // A search at an address where nothing answers is refused with BadRequest and the
            // message checked below.
            var search = await s.Client.PostAsync("/api/IntercomIntegrations/Search", Json($"{{\"RecordingServerId\":{s.ServerId},\"Address\":\"10.0.0.9\",\"Type\":{(int)IntercomIntegrationType.Generic}}}"));
            Assert.Equal(HttpStatusCode.BadRequest, search.StatusCode);
            Assert.Contains("No response at the specified address", await search.Content.ReadAsStringAsync());
        }
    }
}
