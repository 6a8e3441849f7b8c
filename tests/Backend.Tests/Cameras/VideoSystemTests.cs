using Newtonsoft.Json.Linq;
using ProtectorNet.Stubs.ExacqStandIn;
using ProtectorNet.Stubs.MilestoneStandIn;
using ProtectorNet.Stubs.ValnebexNetStandIn;
using Backend.Tests.Status;
using static Backend.Tests.Cameras.HikvisionIntegratorTests;

namespace Backend.Tests.Cameras;

// The video systems whose syncronizers have no camera actions (ValnebexNet 099, exacqVision 044, Milestone 022), each added at
// /api/CameraIntegrators pointing at its stand-in, synced, its three cameras listed and one linked to a door.
[Collection("Status metadata")]
public class VideoSystemTests
{
    /// <summary>Syncs the integrator (the groups given, or all), and links the camera named Lobby to the door; the names synced.</summary>
    private static async Task<string[]> SyncAndLinkLobby(HttpClient client, int id, int door, string groups = "")
    {
        // An empty groups string yields "Groups":[]; callers pass group ids already quoted as JSON
        // strings.
        var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json($"{{\"Groups\":[{groups}]}}"));
        Assert.True(sync.IsSuccessStatusCode, await sync.Content.ReadAsStringAsync());
        var cameras = (JArray)JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Cameras/All"))["results"]!;
        // Single requires exactly one camera named Lobby among the synced cameras.
        var lobby = (int)cameras.Single(e => (string)e["name"]! == "Lobby")["id"]!;
        // Links Lobby to the door as its primary camera.
        var link = await client.PostAsync($"/api/Doors/{door}/Cameras/{lobby}", Json("{\"IsPrimary\":true}"));
        Assert.True(link.IsSuccessStatusCode, await link.Content.ReadAsStringAsync());
        var assigned = JObject.Parse(await client.GetStringAsync($"/api/Doors/{door}/CamerasAssigned"))["results"]!;
        // The door must list Lobby as its only assigned camera.
        Assert.Equal([lobby], assigned.Select(e => (int)e["id"]!));
        // The names are sorted, so the order the system reports them in does not matter.
        return cameras.Select(e => (string)e["name"]!).Order().ToArray();
    }

    [Fact]
    public async Task A_ValnebexNet_servers_group_is_synced_and_a_camera_linked_to_a_door()
    {
        using var server = new StandInVideoServer(0, "admin", "secret", "Lobby", "Yard", "Gate");
        await using var web = new SignedInWebServer();
        // The door returned by AddRecorder is the one Lobby is linked to.
        var (client, id, door) = await AddRecorder(web, server.Address, "secret", type: 0);
        using (client)
        {
            var groups = JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Groups"));
            Assert.Equal("Cameras=group-1", string.Join(",", groups["groups"]!.Select(e => $"{e["key"]}={e["value"]}")));
            // The group id is passed quoted, as a JSON string.
            Assert.Equal(["Gate", "Lobby", "Yard"], await SyncAndLinkLobby(client, id, door, "\"group-1\""));
        }
    }

    [Fact]
    public async Task A_ValnebexNet_login_refused_fails_the_sync_with_the_servers_code()
    {
        // One camera is enough here, since the sync fails before any camera is read.
        using var server = new StandInVideoServer(0, "admin", "secret", "Lobby");
        await using var web = new SignedInWebServer();
        // A wrong password, so the server refuses the login.
        var (client, id, _) = await AddRecorder(web, server.Address, "wrong", type: 0);
        using (client)
        {
            // The body has no Groups field, which leads to a different failure message than the
            // group sync below.
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{}"));
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, sync.StatusCode);
            Assert.Equal("Failed to syncronize with integrator. Error Code: Failed to Get Site List. Error ClientNotLoggedIn",
                (string)JObject.Parse(await sync.Content.ReadAsStringAsync())["ResponseStatus"]!["Message"]!);
        }
    }

    [Fact]
    public async Task A_ValnebexNet_login_refused_fails_a_group_sync_with_the_servers_code()
    {
        using var server = new StandInVideoServer(0, "admin", "secret", "Lobby");
        await using var web = new SignedInWebServer();
        var (client, id, _) = await AddRecorder(web, server.Address, "wrong", type: 0);
        using (client)
        {
            // With a group named, the failure comes from the login step, with a different message.
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{\"Groups\":[\"group-1\"]}"));
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, sync.StatusCode);
            Assert.Equal("Failed to syncronize with integrator. Error Code: Login to Valnebex Nucleus failed. Error InvalidPassword",
                (string)JObject.Parse(await sync.Content.ReadAsStringAsync())["ResponseStatus"]!["Message"]!);
        }
    }

    [Fact]
    public async Task An_exacqVision_servers_cameras_are_synced_and_one_linked_to_a_door()
    {
        using var service = new StandInWebService(0, "admin", "secret", "Lobby", "Yard", "Gate");
        await using var web = new SignedInWebServer();
        var (client, id, door) = await AddRecorder(web, service.Address, "secret", type: 2);
        // Type 2 with no groups, so the sync covers the whole server.
        using (client)
            Assert.Equal(["Gate", "Lobby", "Yard"], await SyncAndLinkLobby(client, id, door));
    }

    [Fact]
    public async Task A_Milestone_servers_cameras_are_synced_and_one_linked_to_a_door()
    {
        using var server = new StandInMobileServer(0, "admin", "secret", "Lobby", "Yard", "Gate");
        await using var web = new SignedInWebServer();
        var (client, id, door) = await AddRecorder(web, server.Address, "secret", type: 1);
        // Type 1 with no groups, so the sync covers the whole server.
        using (client)
            Assert.Equal(["Gate", "Lobby", "Yard"], await SyncAndLinkLobby(client, id, door));
    }
}
