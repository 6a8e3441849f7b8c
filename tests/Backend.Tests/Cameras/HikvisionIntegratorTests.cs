/*
 * Tests a recorder video system added through /api/CameraIntegrators against a simulated recorder.
 * AddRecorder, also used by other camera tests, switches the host to the embedded vendor services,
 * seeds a partition with a door and posts the integrator with the given type and password. The
 * tests then sync, list the cameras and link them to doors, and read back associations and
 * snapshots. One test checks that a refused password makes the sync fail with the integrator's
 * error message.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Stubs.HikvisionStandIn;
using Backend.Tests.Reports;
using Backend.Tests.Status;

namespace Backend.Tests.Cameras;

// A Hikvision recorder (the ISAPI stand-in, Digest auth) added as a video system at /api/CameraIntegrators in the embedded
// vendor build (the main one gates cameras off), synced, its cameras listed, one linked to a door and its snapshot taken.
[Collection("Status metadata")]
public class HikvisionIntegratorTests
{
    /// <summary>
    /// Wraps raw JSON text as a UTF-8 application/json request body.
    /// </summary>
    internal static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    /// <summary>The video system of the given type, added at /api/CameraIntegrators for a seeded partition with one door.</summary>
    internal static async Task<(HttpClient, int Integrator, int Door)> AddRecorder(SignedInWebServer web, string address, string password, int type = 5)
    {
        // A derived factory with the embedded vendor services; seeding, the client and every
        // request made through it use these services.
        var factory = web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));
        // Only the partition and door are kept, so the seeding context is disposed at once.
        var (db, _, partition, door) = await ReportGeneratorTests.Seed(factory.Services);
        db.Dispose();
        var client = factory.CreateClient();
        // The signed-in cookie from the base server is sent with every request of the derived
        // factory's client.
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        // Type defaults to 5; the password is stored as given, so a wrong one fails only when the
        // sync signs in.
        var added = await client.PostAsync("/api/CameraIntegrators", Json($"{{\"Name\":\"Recorder\",\"PartitionId\":{partition.Id},\"IntegratorType\":{type}," +
            $"\"Address\":\"{address}\",\"Username\":\"admin\",\"Password\":\"{password}\",\"TimeZone\":\"UTC\"}}"));
        Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());
        // The caller owns the returned client and disposes it.
        return (client, (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!, door.Id);
    }

    [Fact]
    public async Task The_recorders_cameras_are_synced_one_is_linked_to_a_door_and_its_snapshot_comes_from_the_recorder()
    {
        using var recorder = new StandInRecorder(0, "admin", "secret", "Lobby", "Yard", "Gate");
        await using var web = new SignedInWebServer();
        var (client, id, door) = await AddRecorder(web, recorder.Address, "secret");
        using (client)
        {
            // An empty sync body syncs every camera of the recorder.
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{}"));
            Assert.True(sync.IsSuccessStatusCode, await sync.Content.ReadAsStringAsync());

            var cameras = (JArray)JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Cameras/All"))["results"]!;
            Assert.Equal(["Gate", "Lobby", "Yard"], cameras.Select(e => (string)e["name"]!).Order());
            var lobby = (int)cameras.Single(e => (string)e["name"]! == "Lobby")["id"]!;

            // Links the camera as the door's primary camera; CamerasAssigned then lists only that
            // camera.
            var link = await client.PostAsync($"/api/Doors/{door}/Cameras/{lobby}", Json("{\"IsPrimary\":true}"));
            Assert.True(link.IsSuccessStatusCode, await link.Content.ReadAsStringAsync());
            var assigned = JObject.Parse(await client.GetStringAsync($"/api/Doors/{door}/CamerasAssigned"))["results"]!;
            Assert.Equal([lobby], assigned.Select(e => (int)e["id"]!));
            // A link to a monitored door alone is listed with that door's name among the camera's links.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Loads the seeded door with its panel, partition and customer, so the IO panel
                // can be placed in the same site and partition.
                var front = await db!.AllDoors.Include(a => a.ParentPanel).ThenInclude(a => a.Partition).ThenInclude(a => a.Customer).SingleAsync(a => a.Id == door);
                var (partition, model) = (front.ParentPanel.Partition, await web.Factory.Services.GetRequiredService<IPanelModelManager>().FindPanelModel("POE-IO-64"));
                // An IO panel on the door panel's site supplies the input that the monitored door
                // is built on.
                var panel = new IOPanel(partition.Customer, partition, model, front.ParentPanel.SiteId, "Dock IO", "", "0012F3000030", 0, 1);
                var input = new IOInputConfiguration { Name = "Input 1", IndexOnPanel = 1, InputUsage = IOInputUsage.Disable, Customer = partition.Customer };
                panel.InputConfigurationItems.Add(input);
                db.Add(panel);
                // The first save assigns the input's id, which the monitored door's InputId needs
                // in the second save.
                await db.SaveChangesAsync();
                db.Add(new CameraAssociation { CameraId = lobby, MonitoredDoor = new MonitoredDoor(partition.Customer, panel, input, "Dock door", "") { InputId = input.Id } });
                await db.SaveChangesAsync();
            }
            var links = await client.GetAsync($"/api/Cameras/{lobby}/Associations");
            Assert.True(links.IsSuccessStatusCode, await links.Content.ReadAsStringAsync());
            // The camera's associations name both the seeded front door and the monitored dock
            // door.
            Assert.Equal(["Dock door", "Front door"], JObject.Parse(await links.Content.ReadAsStringAsync())["results"]!.Select(e => (string)e["deviceName"]!).Order());

            var snapshot = await client.GetAsync($"/api/Cameras/{lobby}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            // The body equals the simulated recorder's image for the lobby camera, passed through
            // unchanged.
            Assert.Equal(StandInRecorder.Png(16, 16, 70, 205, 128), await snapshot.Content.ReadAsByteArrayAsync());
        }
    }

    [Fact]
    public async Task The_second_cameras_snapshot_comes_from_its_own_channel()
    {
        using var recorder = new StandInRecorder(0, "admin", "secret", "Lobby", "Yard");
        await using var web = new SignedInWebServer();
        var (client, id, _) = await AddRecorder(web, recorder.Address, "secret");
        using (client)
        {
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{}"));
            Assert.True(sync.IsSuccessStatusCode, await sync.Content.ReadAsStringAsync());
            var cameras = (JArray)JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Cameras/All"))["results"]!;
            var yard = (int)cameras.Single(e => (string)e["name"]! == "Yard")["id"]!;

            var snapshot = await client.GetAsync($"/api/Cameras/{yard}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            // The yard camera's image differs from the lobby's, which shows the request used the
            // second camera's channel.
            Assert.Equal(StandInRecorder.Png(16, 16, 140, 155, 128), await snapshot.Content.ReadAsByteArrayAsync());
        }
    }

    [Fact]
    public async Task A_wrong_password_fails_the_sync_with_the_integrators_error()
    {
        using var recorder = new StandInRecorder(0, "admin", "secret", "Lobby");
        await using var web = new SignedInWebServer();
        // The wrong password is stored without error when the integrator is added; only the sync
        // fails.
        var (client, id, _) = await AddRecorder(web, recorder.Address, "wrong");
        using (client)
        {
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{}"));
            Assert.Equal(HttpStatusCode.BadRequest, sync.StatusCode);
            // The error message is compared exactly as the API returns it.
            Assert.Equal("Failed to syncronize with integrator. Error Code: InternalError",
                (string)JObject.Parse(await sync.Content.ReadAsStringAsync())["ResponseStatus"]!["Message"]!);
        }
    }
}
