/*
 * Runs an embedded web server against a StandInRecordingServer end to end, through the
 * RecordingHub and the REST API. Embedded builds a factory whose vendor features carry the
 * RecordingServer flag, and StandIn points a recording server at that factory's hub. Accepted
 * seeds a partition, starts the server, accepts it through the API and waits for its cameras to
 * arrive. Each test then works from the returned client, server, id and partition: Store and Hook
 * create and fire web-triggered action plans, WaitFor polls what the server has seen, and Stored
 * reads the tenant database.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Newtonsoft.Json.Linq;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Storage.Snapshots;
using ProtectorNet.Stubs.RecordingServerStandIn;
using Backend.Tests.Reports;
using Backend.Tests.Status;
using static Backend.Tests.Cameras.HikvisionIntegratorTests;

namespace Backend.Tests.Cameras;

// The vendor's recording server (stubs/RecordingServerStandIn) connects to the RecordingHub, registers with its key, is
// accepted at /api/RecordingServers in the embedded vendor build (the main one gates cameras off; the storage routes
// follow the RecordingServer flag, which no vendor build sets, added here), logs in with the
// secret the hub gave it, reports its cameras, and a camera's snapshot comes back through the hub; its storage, a
// recording an action plan triggers (range, storage use, export uploaded back), a browser's streams signalled through
// both hubs, and a camera's moves and presets.
[Collection("Status metadata")]
public class RecordingServerTests
{
    /// <summary>
    /// Keeps every flag of the embedded vendor and ORs in RecordingServer, so a check of
    /// FeatureFlags sees both.
    /// </summary>
    private sealed class RecordingVendor : VendorSpecific.EmbeddedVendorFeatures
    {
        public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.RecordingServer;
    }

    /// <summary>
    /// Returns a derived factory; ConfigureTestServices runs after the app's own registrations, so
    /// with the default container these singletons are the ones a single IVendorFeatures or
    /// IFeatureDefinitionProvider resolves to.
    /// </summary>
    private static WebApplicationFactory<App.WebServer.Program> Embedded(SignedInWebServer web) =>
        web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(services =>
        {
            var vendor = new RecordingVendor();
            var features = new ConfigurationBuilder();
            // Whatever GenerateFeatureConfig adds to the builder becomes the only configuration
            // the feature definition provider below reads.
            vendor.GenerateFeatureConfig(features);
            services.AddSingleton<IVendorFeatures>(vendor);
            services.AddSingleton<IFeatureDefinitionProvider>(new ConfigurationFeatureDefinitionProvider(features.Build()));
        }));

    /// <summary>
    /// The hub URL is resolved against the test server's base address, and the key file is a fresh
    /// temp path on each call, so two servers in one test never share a key file; CreateHandler is
    /// passed as a method group, so the server's HTTP goes through the in-memory test server rather
    /// than a socket.
    /// </summary>
    private static StandInRecordingServer StandIn(WebApplicationFactory<App.WebServer.Program> factory, params string[] cameras) =>
        new(new Uri(factory.Server.BaseAddress, "rt/recordingHub").ToString(),
            Path.Combine(Path.GetTempPath(), $"recording-server-{Guid.NewGuid():N}.key"), factory.Server.CreateHandler, cameras);

    /// <summary>A registered stand-in with three cameras, accepted into a seeded partition; its id once it has logged in.</summary>
    private static async Task<(HttpClient, StandInRecordingServer, int Id, Partition)> Accepted(WebApplicationFactory<App.WebServer.Program> factory, SignedInWebServer web)
    {
        // Only the partition is kept from the seed; the database context it returns is disposed at
        // once.
        var (db, _, partition, _) = await ReportGeneratorTests.Seed(factory.Services);
        db.Dispose();
        var client = factory.CreateClient();
        // The signed-in cookie authenticates every API call made with this client.
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        var server = StandIn(factory, "Lobby", "Yard", "Gate");
        Assert.True(await server.Start());
        // Single expects exactly one unknown server right after Start; none or several fails the
        // test here.
        var unknown = JObject.Parse(await client.GetStringAsync("/api/RecordingServers/Unknown"))["results"]!.Single();
        // The body is built by hand: the unknown server's id is spliced in unquoted, with
        // discovery mode 0 and no credentials.
        var added = await client.PostAsync("/api/RecordingServers", Json($"{{\"Name\":\"NVR\",\"UnknownServerId\":{unknown["id"]}," +
            $"\"PartitionId\":{partition.Id},\"TimeZone\":\"UTC\",\"CameraDiscoveryMode\":0,\"Credentials\":[]}}"));
        Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());
        // This id is what the server should later report as its own after logging in.
        var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
        // Polls every 100 ms for up to 600 tries (about 60 s) until three cameras are reported; it
        // returns anyway on timeout, so the callers' assertions catch a short camera list.
        for (var waited = 0; server.Cameras.Count < 3 && waited < 600; waited++) await Task.Delay(100);
        return (client, server, id, partition);
    }

    [Fact]
    public async Task An_accepted_recording_server_logs_in_its_cameras_are_listed_and_a_snapshot_comes_through_the_hub()
    {
        await using var web = new SignedInWebServer();
        var (client, server, id, _) = await Accepted(Embedded(web), web);
        await using (server)
        using (client)
        {
            Assert.True(server.LoggedIn);
            // The id the server logged in under must be the one the API returned when it was
            // accepted.
            Assert.Equal(id, server.Id);
            // The trial's camera licence holds no cameras: they are stored disabled, each with its details, and the camera list
            // (enabled cameras) has none.
            var names = await Task.WhenAll(server.Cameras.Keys.Select(async e =>
                (string)JObject.Parse(await client.GetStringAsync($"/api/Cameras/{e}/Details"))["result"]!["name"]!));
            // Sorting the names makes the order the cameras were reported in irrelevant.
            Assert.Equal(["Gate", "Lobby", "Yard"], names.Order());
            Assert.Empty(JObject.Parse(await client.GetStringAsync("/api/Cameras"))["results"]!);

            // Cameras maps camera id to camera name, so the Lobby camera's id is its key.
            var lobby = server.Cameras.Single(e => e.Value == "Lobby").Key;
            var snapshot = await client.GetAsync($"/api/Cameras/{lobby}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            // The bytes must match Png(0) exactly, showing the image passed through the hub
            // unchanged.
            Assert.Equal(StandInRecordingServer.Png(0), await snapshot.Content.ReadAsByteArrayAsync());
        }
    }

    [Fact]
    public async Task A_login_with_a_secret_the_hub_did_not_give_is_refused()
    {
        await using var web = new SignedInWebServer();
        // One factory serves both servers, so the second one reaches the same hub the first was
        // accepted on.
        var factory = Embedded(web);
        var (client, server, id, _) = await Accepted(factory, web);
        // A second server with no cameras and its own key file.
        await using var other = StandIn(factory);
        await using (server)
        using (client)
        {
            Assert.True(await other.Start());
            // It presents the accepted server's id and hub key but a wrong secret, so only the
            // secret differs and LoginWith must return false.
            Assert.False(await other.LoginWith(id, "not-the-secret", server.HubKey!));
        }
    }

    /// <summary>
    /// Checks the condition before the first delay, so a condition that already holds returns at
    /// once; otherwise it polls every 100 ms and fails with the given text once 60 s have passed.
    /// </summary>
    private static async Task WaitFor(Func<bool> condition, string what)
    {
        for (var until = DateTime.UtcNow.AddSeconds(60); !condition(); await Task.Delay(100))
            Assert.True(DateTime.UtcNow < until, $"waited 60 s for {what}");
    }

    /// <summary>Stores an action plan of that one action on a web trigger at hooks/NAME (before any hook is called: the triggers are cached).</summary>
    private static async Task Store(WebApplicationFactory<App.WebServer.Program> factory, Partition partition, string name, string action)
    {
        // Guid.Empty picks the tenant database every lookup in this file uses.
        using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            // The action JSON is placed under the Action key of the plan's contents.
            var plan = new ActionPlan { Name = name, CustomerId = partition.CustomerId, PartitionId = partition.Id, PlanType = ActionPlanType.Trigger,
                Contents = $"{{ \"Action\": {action} }}" };
            db.ActionPlans.Add(plan);
            // This first save assigns plan.Id, which the trigger below must reference.
            await db.SaveChangesAsync();
            // POST on hooks/NAME with no auth, so Hook's unauthenticated client can fire it.
            db.ActionPlanTriggers.Add(new ActionPlanTrigger { Name = name, TriggerType = ACETriggerType.Web, WebRoute = $"hooks/{name}", WebMethod = HttpRequestType.POST,
                WebAuthType = WebAuthType.None, ActionPlanId = plan.Id, CustomerId = plan.CustomerId, PartitionId = plan.PartitionId, Logging = ACELogLevel.Info });
            await db.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Uses a fresh client without the cookie and an empty body, and only asserts a success status;
    /// it does not wait for the action, so callers poll for its effect.
    /// </summary>
    private static async Task Hook(WebApplicationFactory<App.WebServer.Program> factory, string name) =>
        Assert.True((await factory.CreateClient().PostAsync($"/hooks/{name}", new StringContent(""))).IsSuccessStatusCode);

    [Fact]
    public async Task A_storage_folder_keeps_a_triggered_recording_whose_range_use_and_export_come_through_the_hub()
    {
        await using var web = new SignedInWebServer();
        var factory = Embedded(web);
        var (client, server, id, partition) = await Accepted(factory, web);
        await using (server)
        using (client)
        {
            // A unique temp folder, so runs never share storage.
            var folder = Directory.CreateTempSubdirectory("recording-storage-").FullName;
            // The first partition of the first drive the server reports; its totalSize is the base
            // for the reserved space below.
            var drive = JObject.Parse(await client.GetStringAsync($"/api/RecordingServers/{id}/LocalStorage"))["results"]![0]!["partitions"]![0]!;
            var total = (long)drive["totalSize"]!;
            // Less than 5% of the partition reserved is refused; the rest is kept by the server.
            var refused = await client.PostAsJsonAsync($"/api/RecordingServers/{id}/Storage", new { Name = "Disk", Path = folder, Type = 0, ReservedSpace = total / 100 });
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            var added = await client.PostAsJsonAsync($"/api/RecordingServers/{id}/Storage", new { Name = "Disk", Path = folder, Type = 0, ReservedSpace = total / 10 });
            Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());
            var storage = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            // Config is keyed by kind and id; the wait ends once the storage has been pushed to
            // the server.
            await WaitFor(() => server.Config.ContainsKey(("Storage", storage)), "the storage at the server");

            // An action plan on a web trigger records the lobby camera: 5 s before, 5 s after.
            var lobby = server.Cameras.Single(e => e.Value == "Lobby").Key;
            // In a $$ raw string only doubled braces interpolate, so the single braces stay
            // literal JSON and the lobby id is spliced in as a number.
            await Store(factory, partition, "record", $$"""{ "_Type": "TriggerRecording", "Parameters": { "CameraId": {{lobby}}, "PreBuffer": 5, "PostBuffer": 5 } }""");
            await Hook(factory, "record");
            await WaitFor(() => server.Recordings.ContainsKey(lobby), "the recording at the server");

            // Profile 0 of the lobby camera should hold exactly one recorded range.
            var range = JArray.Parse(await client.GetStringAsync($"/api/Camera/{lobby}/Profiles/0/Recordings")).Single();
            Assert.Equal("Triggered", (string)range["reason"]!);
            // 5 s pre-buffer plus 5 s post-buffer gives 10 s, compared rounded to one decimal
            // place.
            Assert.Equal(10, ((DateTime)range["stopTime"]! - (DateTime)range["startTime"]!).TotalSeconds, 1);
            // The single recording listed in the single storage result.
            var use = JObject.Parse(await client.GetStringAsync($"/api/RecordingServers/{id}/StorageStats"))["results"]!.Single()["recordings"]!.Single();
            Assert.Equal("Lobby", (string)use["cameraName"]!);
            // The recording's size is the length of the Png(0) bytes the server holds.
            Assert.Equal(StandInRecordingServer.Png(0).Length, (long)use["size"]!);
            // The times are formatted to whole seconds, so any fraction is dropped from the range
            // asked for.
            var span = $"startTime={(DateTime)range["startTime"]!:yyyy-MM-ddTHH:mm:ssZ}&stopTime={(DateTime)range["stopTime"]!:yyyy-MM-ddTHH:mm:ssZ}";
            // The exported video for that span is the same bytes the server recorded.
            Assert.Equal(StandInRecordingServer.Png(0), await client.GetByteArrayAsync($"/api/Cameras/{lobby}/ExportVideo?{span}"));

            // While its folder is there, a storage is only disabled; once the folder is gone it is removed at the server too.
            Assert.True((bool)JObject.Parse(await (await client.DeleteAsync($"/api/RecordingStorage/{storage}")).Content.ReadAsStringAsync())["disabled"]!);
            // Removing the folder lets the second delete remove the storage instead of disabling
            // it.
            Directory.Delete(folder, true);
            Assert.False((bool)JObject.Parse(await (await client.DeleteAsync($"/api/RecordingStorage/{storage}")).Content.ReadAsStringAsync())["disabled"]!);
            // The removal must also reach the server's config.
            await WaitFor(() => !server.Config.ContainsKey(("Storage", storage)), "the storage removed at the server");
        }
    }

    [Fact]
    public async Task A_browsers_streams_are_refused_for_a_disabled_camera_and_answered_by_the_recording_server_through_the_hubs()
    {
        await using var web = new SignedInWebServer();
        var factory = Embedded(web);
        var (client, server, id, _) = await Accepted(factory, web);
        await using (server)
        using (client)
        {
            // The reported cameras stay disabled (the trial's camera licence); one added by hand is enabled.
            var added = await client.PostAsJsonAsync("/api/Cameras", new { RecordingServerId = id, Name = "Door", IpAddress = "127.0.0.20", Username = "admin", Password = "admin" });
            Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());
            // The id of the hand-added camera.
            var door = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            var lobby = server.Cameras.Single(e => e.Value == "Lobby").Key;
            // Each call builds a new notification-hub connection; long polling works over plain
            // HTTP requests, so the test server's handler can carry it, and the cookie signs it in
            // as the browser.
            HubConnection Browser() => new HubConnectionBuilder().WithUrl(new Uri(factory.Server.BaseAddress, "rt/notificationHub"), options =>
            {
                options.Transports = HttpTransportType.LongPolling;
                options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                options.Headers["Cookie"] = web.Cookie;
            }).Build();
            await using var browser = Browser();
            var errors = new List<(Guid, int, string)>();
            var answers = new List<(Guid, string)>();
            var candidates = new List<(Guid, string)>();
            // Handlers are registered before StartAsync, so no message arriving after the
            // connection opens is missed.
            browser.On<Guid, int, string>("StreamError", (session, camera, error) => errors.Add((session, camera, error)));
            browser.On<Guid, string>("WebRTCOffer", (session, answer) => answers.Add((session, answer)));
            browser.On<Guid, string>("WebRTCICECandidate", (session, candidate) => candidates.Add((session, candidate)));
            await browser.StartAsync();
            // A minimal SDP offer with one receive-only video line; the answer is expected to
            // mirror it as send-only.
            const string offer = "v=0\r\no=- 1 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\nm=video 9 UDP/TLS/RTP/SAVPF 96\r\na=mid:0\r\na=recvonly\r\n";

            var refused = Guid.NewGuid();
            // Arguments: server id, session id, camera, two zeros, then the offer.
            await browser.InvokeAsync("AddLiveStream", id, refused, lobby, 0, 0, offer);
            await WaitFor(() => errors.Count == 1, "the refusal at the browser");
            // The disabled lobby camera is refused before reaching the server, with its session
            // and camera echoed back.
            Assert.Equal((refused, lobby, "CameraNotActive"), Assert.Single(errors));

            var live = Guid.NewGuid();
            await browser.InvokeAsync("AddLiveStream", id, live, door, 0, 0, offer);
            // The enabled door camera reaches the server, which answers with an SDP and one ICE
            // candidate.
            await WaitFor(() => answers.Count == 1 && candidates.Count == 1, "the server's answer and candidate");
            // No second error arrived for the live stream.
            Assert.Single(errors);
            Assert.Equal(live, answers[0].Item1);
            // The answer repeats the offer's media line and adds a connection line and sendonly.
            Assert.Contains("m=video 9 UDP/TLS/RTP/SAVPF 96\r\nc=IN IP4 127.0.0.1\r\na=sendonly\r\na=mid:0", answers[0].Item2);
            await browser.InvokeAsync("WebRTCICECandidate", id, live, "candidate:1 1 udp 1 127.0.0.1 50000 typ host");
            // Streams is keyed by session id; the browser's candidate must arrive on that stream
            // at the server.
            await WaitFor(() => server.Streams[live].Candidates.Count == 1, "the browser's candidate at the server");
            await browser.InvokeAsync("ClosePeerConnection", id, live);
            // Closing the peer connection removes the stream at the server.
            await WaitFor(() => server.Streams.IsEmpty, "the stream closed at the server");

            // A playback at a time the server holds no recording of: the server's error reaches the browser.
            await using var player = Browser();
            // RunContinuationsAsynchronously keeps the awaiting code off the thread that runs the
            // SignalR handler.
            var playbackError = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // This StreamError handler takes four arguments, joining the error type and message
            // into one string.
            player.On<Guid, int, string, string>("StreamError", (_, _, type, error) => playbackError.TrySetResult($"{type}: {error}"));
            await player.StartAsync();
            await player.InvokeAsync("AddPlaybackStream", id, Guid.NewGuid(), door, 0, 0, new DateTime(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc), offer, "");
            // The playback error must arrive within 60 s and carry the server's own message.
            Assert.Equal("CameraNotActive: No recording at 2026-01-01 08:00:00", await playbackError.Task.WaitAsync(TimeSpan.FromSeconds(60)));
        }
    }

    [Fact]
    public async Task A_cameras_moves_and_presets_reach_the_recording_server()
    {
        await using var web = new SignedInWebServer();
        var (client, server, id, _) = await Accepted(Embedded(web), web);
        await using (server)
        using (client)
        {
            // The Yard camera's id.
            var yard = server.Cameras.Single(e => e.Value == "Yard").Key;
            // Moves right at full speed until the stop: further right by the time between the two calls.
            Assert.True((await client.PostAsync($"/api/Camera/{yard}/MovePTZ?x=1&y=0&z=0", null)).IsSuccessStatusCode);
            Assert.True((await client.PostAsync($"/api/Camera/{yard}/MovePTZ?x=0&y=0&z=0", null)).IsSuccessStatusCode);
            // Positions is keyed by camera id.
            var panned = server.Positions[yard];
            // A pure pan moves only X: positive X and zero Y.
            Assert.True(panned.X > 0 && panned.Y == 0, $"{panned}");

            // The place is kept as a preset at the server (its token kept with it), renamed, recalled after another move, removed.
            var added = await client.PostAsJsonAsync($"/api/Cameras/{yard}/Presets", new { Name = "Gate view" });
            Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());
            var preset = JObject.Parse(await added.Content.ReadAsStringAsync());
            // sourceId holds the server's token for the preset, which the server's Presets are
            // keyed by.
            var token = (string)preset["sourceId"]!;
            // The server keeps the name and the position at the time the preset was saved.
            Assert.Equal(("Gate view", panned), server.Presets[(yard, token)]);
            // Renaming uses the API's preset id, while the server is checked by token.
            Assert.True((await client.PutAsJsonAsync($"/api/Cameras/{yard}/Presets/{preset["id"]}", new { Name = "Yard gate" })).IsSuccessStatusCode);
            Assert.Equal("Yard gate", server.Presets[(yard, token)].Name);
            // A tilt moves the camera away from the preset position.
            Assert.True((await client.PostAsync($"/api/Camera/{yard}/MovePTZ?x=0&y=1&z=0", null)).IsSuccessStatusCode);
            // GotoPreset takes the token, not the API's id.
            Assert.True((await client.PostAsync($"/api/Camera/{yard}/GotoPreset/{token}", null)).IsSuccessStatusCode);
            // Recalling the preset restores the exact panned position.
            Assert.Equal(panned, server.Positions[yard]);
            Assert.True((await client.DeleteAsync($"/api/Cameras/{yard}/Presets/{preset["id"]}")).IsSuccessStatusCode);
            // Deleting the only preset leaves none at the server.
            Assert.Empty(server.Presets);
        }
    }

    [Fact]
    public async Task Automation_recalls_a_cameras_preset_and_retrieves_its_snapshot_through_the_hub()
    {
        await using var web = new SignedInWebServer();
        var factory = Embedded(web);
        var (client, server, _, partition) = await Accepted(factory, web);
        await using (server)
        using (client)
        {
            // A concurrent queue, so lines the server logs can be added while the test reads them.
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Every line the server logs goes into the queue.
            server.Log = log.Enqueue;
            var yard = server.Cameras.Single(e => e.Value == "Yard").Key;
            // The preset is saved before any move, at the camera's starting position.
            var preset = JObject.Parse(await (await client.PostAsJsonAsync($"/api/Cameras/{yard}/Presets", new { Name = "Home" })).Content.ReadAsStringAsync());
            Assert.True((await client.PostAsync($"/api/Camera/{yard}/MovePTZ?x=1&y=0&z=0", null)).IsSuccessStatusCode);
            Assert.True((await client.PostAsync($"/api/Camera/{yard}/MovePTZ?x=0&y=0&z=0", null)).IsSuccessStatusCode);
            // The pan moved the camera off its default position, so returning to default later
            // shows that the recall worked.
            Assert.NotEqual(default, server.Positions[yard]);

            // PresetId is the server's token, quoted as a JSON string.
            await Store(factory, partition, "recall", $$"""{ "_Type": "RecallPTZPreset", "Parameters": { "CameraId": {{yard}}, "PresetId": "{{preset["sourceId"]}}" } }""");
            await Store(factory, partition, "snap", $$"""{ "_Type": "RetrieveSnapshot", "Parameters": { "CameraId": {{yard}} } }""");
            await Hook(factory, "recall");
            // The recall has worked once the position is back to default, where the preset was
            // saved.
            await WaitFor(() => server.Positions[yard] == default, "the camera back at its preset");
            await Hook(factory, "snap");
            // The server logs this exact line when a snapshot is asked of it.
            await WaitFor(() => log.Contains("snapshot of Yard at now"), "the snapshot asked of the server");
        }
    }

    [Fact]
    public async Task A_door_event_makes_its_linked_camera_record_and_snap_and_an_event_the_server_reports_is_stored()
    {
        await using var web = new SignedInWebServer();
        var factory = Embedded(web);
        var (client, server, _, partition) = await Accepted(factory, web);
        await using (server)
        using (client)
        {
            var services = factory.Services;
            var lobby = server.Cameras.Single(e => e.Value == "Lobby").Key;
            DoorBase door;
            using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Front door comes from the seeded data.
                door = await db.AllDoors.FirstAsync(e => e.Name == "Front door");
                // Links the lobby camera to the door as primary and adds two rules sending
                // forced-open door states and motion ON events to the database sink.
                db.AddRange(new CameraAssociation { CameraId = lobby, DoorId = door.Id, IsPrimary = true },
                    new NotificationRule { CustomerId = partition.CustomerId, PartitionId = partition.Id, DestinationSinkId = "database", Accept = true,
                        Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE },
                    new NotificationRule { CustomerId = partition.CustomerId, PartitionId = partition.Id, DestinationSinkId = "database", Accept = true,
                        Expression = "STATE=ON", NotificationTypesCSV = StateIds.CAMERA_MOTION_STATUS });
                await db.SaveChangesAsync();
            }
            // The rules were written straight to the database, so they are loaded into the rule
            // manager before any notification is processed.
            await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());
            // A live camera rule of both kinds, Snapshot and TriggerRecording, with a 5 s
            // post-buffer, matching the same forced-open expression.
            var rule = await client.PostAsync("/api/LiveCameraRules", Json($"{{\"PartitionId\":{partition.Id},\"Type\":\"Snapshot, TriggerRecording\"," +
                $"\"PostBuffer\":5,\"Expression\":\"STATE=FORCED_OPEN\",\"NotificationTypesCSV\":\"{StateIds.DOOR_CONTACT_STATE}\"}}"));
            Assert.True(rule.IsSuccessStatusCode, await rule.Content.ReadAsStringAsync());

            // The camera sink: the door's camera records 0 s before and 5 s after, and its snapshot is kept with the notification.
            var at = DateTime.UtcNow;
            // A door-contact notification in the forced_open state for the door, with a camera
            // entry for the door and a timestamp to the millisecond.
            var forced = (StoredNotification)new CreateNotificationContext(partition.CustomerId, partition.Id, at, at, StateIds.DOOR_CONTACT_STATE)
                .WithStateVal("forced_open").AddDoor(door).AddCamera(new CameraDeviceReturn { DeviceType = "Door", DeviceId = door.Id }, at.ToString("yyyy-MM-ddTHH:mm:ss.fff"))
                .Finalize();
            await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, forced);
            await WaitFor(() => server.Recordings.ContainsKey(lobby), "the recording at the server");
            // Without a pre-buffer the range is just the 5 s post-buffer, compared rounded to one
            // decimal place.
            Assert.Equal(5, (server.Recordings[lobby].Single().StopTime - server.Recordings[lobby].Single().StartTime).TotalSeconds, 1);
            CameraSnapshot? snapshot = null;
            // The assignment inside the lambda keeps the snapshot found by the last poll.
            await WaitFor(() => (snapshot = Stored(services, db => db.CameraSnapshots.SingleOrDefault(e => e.NotificationId == forced.UniqueId))) != null, "the snapshot");
            Assert.Equal(lobby, snapshot!.CameraId);
            // The snapshot storage, read by the notification-and-camera key, holds the same bytes
            // the server returned.
            Assert.Equal(StandInRecordingServer.Png(0), await services.GetRequiredService<ISnapshotStorage>().ReadAsync(Guid.Empty, SnapshotKey.ForNotificationCamera(forced.UniqueId, lobby)));

            // The recording server's motion event is stored as the camera's notification, with its message.
            await server.SendEvent(StateIds.CAMERA_MOTION_STATUS, "ON", lobby, "Motion in the lobby");
            StoredNotification? motion = null;
            // Both navigations are included so they are loaded before Stored disposes the context.
            await WaitFor(() => (motion = Stored(services, db => db.StoredNotifications.Include(e => e.CameraNotification).Include(e => e.MessageNotification)
                .SingleOrDefault(e => e.StateType == StateIds.CAMERA_MOTION_STATUS && e.CameraNotification != null && e.MessageNotification != null))) != null,
                "the motion event stored with its camera and message");
            Assert.Equal((lobby, "Motion in the lobby"), (motion!.CameraNotification.CameraId, motion.MessageNotification.Message));
        }
    }

    /// <summary>
    /// Blocks on LocateDatabase because WaitFor takes a plain Func&lt;bool&gt;; each call opens and
    /// disposes a fresh context, so each poll sees rows written since the last one instead of
    /// entities already tracked.
    /// </summary>
    private static T? Stored<T>(IServiceProvider services, Func<MainDatabaseContext, T> find)
    {
        using var db = services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty).GetAwaiter().GetResult();
        return find(db!);
    }
}
