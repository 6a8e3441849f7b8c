using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json.Linq;
using ProtectorNet.Stubs.RecordingServerStandIn;
using Backend.Tests.Reports;
using Backend.Tests.Status;
using static Backend.Tests.Cameras.HikvisionIntegratorTests;

namespace Backend.Tests.Cameras;

// The vendor's recording server (stubs/RecordingServerStandIn) connects to the RecordingHub, registers with its key, is
// accepted at /api/RecordingServers in the embedded vendor build (the main one gates cameras off), logs in with the
// secret the hub gave it, reports its cameras, and a camera's snapshot comes back through the hub.
[Collection("Status metadata")]
public class RecordingServerTests
{
    private static WebApplicationFactory<App.WebServer.Program> Embedded(SignedInWebServer web) =>
        web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));

    private static StandInRecordingServer StandIn(WebApplicationFactory<App.WebServer.Program> factory, params string[] cameras) =>
        new(new Uri(factory.Server.BaseAddress, "rt/recordingHub").ToString(),
            Path.Combine(Path.GetTempPath(), $"recording-server-{Guid.NewGuid():N}.key"), factory.Server.CreateHandler, cameras);

    /// <summary>A registered stand-in with three cameras, accepted into a seeded partition; its id once it has logged in.</summary>
    private static async Task<(HttpClient, StandInRecordingServer, int Id)> Accepted(WebApplicationFactory<App.WebServer.Program> factory, SignedInWebServer web)
    {
        var (db, _, partition, _) = await ReportGeneratorTests.Seed(factory.Services);
        db.Dispose();
        var client = factory.CreateClient();
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        var server = StandIn(factory, "Lobby", "Yard", "Gate");
        Assert.True(await server.Start());
        var unknown = JObject.Parse(await client.GetStringAsync("/api/RecordingServers/Unknown"))["results"]!.Single();
        var added = await client.PostAsync("/api/RecordingServers", Json($"{{\"Name\":\"NVR\",\"UnknownServerId\":{unknown["id"]}," +
            $"\"PartitionId\":{partition.Id},\"TimeZone\":\"UTC\",\"CameraDiscoveryMode\":0,\"Credentials\":[]}}"));
        Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());
        var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
        for (var waited = 0; server.Cameras.Count < 3 && waited < 600; waited++) await Task.Delay(100);
        return (client, server, id);
    }

    [Fact]
    public async Task An_accepted_recording_server_logs_in_its_cameras_are_listed_and_a_snapshot_comes_through_the_hub()
    {
        await using var web = new SignedInWebServer();
        var (client, server, id) = await Accepted(Embedded(web), web);
        await using (server)
        using (client)
        {
            Assert.True(server.LoggedIn);
            Assert.Equal(id, server.Id);
            // The trial's camera licence holds no cameras: they are stored disabled, each with its details, and the camera list
            // (enabled cameras) has none.
            var names = await Task.WhenAll(server.Cameras.Keys.Select(async e =>
                (string)JObject.Parse(await client.GetStringAsync($"/api/Cameras/{e}/Details"))["result"]!["name"]!));
            Assert.Equal(["Gate", "Lobby", "Yard"], names.Order());
            Assert.Empty(JObject.Parse(await client.GetStringAsync("/api/Cameras"))["results"]!);

            var lobby = server.Cameras.Single(e => e.Value == "Lobby").Key;
            var snapshot = await client.GetAsync($"/api/Cameras/{lobby}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            Assert.Equal(StandInRecordingServer.Png(0), await snapshot.Content.ReadAsByteArrayAsync());
        }
    }

    [Fact]
    public async Task A_login_with_a_secret_the_hub_did_not_give_is_refused()
    {
        await using var web = new SignedInWebServer();
        var factory = Embedded(web);
        var (client, server, id) = await Accepted(factory, web);
        await using var other = StandIn(factory);
        await using (server)
        using (client)
        {
            Assert.True(await other.Start());
            Assert.False(await other.LoginWith(id, "not-the-secret", server.HubKey!));
        }
    }
}
