using System.Net;
using Newtonsoft.Json.Linq;
using ProtectorNet.Stubs.DWSpectrumStandIn;
using Backend.Tests.Status;
using static Backend.Tests.Cameras.HikvisionIntegratorTests;

namespace Backend.Tests.Cameras;

// A DW Spectrum media server (its stand-in) added as a video system (type 3): its media server listed as the group, its
// cameras synced, one linked to a door, and the DW Spectrum actions (008 DWSpectrumActions on DWSpectrumAPI): a snapshot,
// a PTZ preset stored on the camera, a stream ticket.
[Collection("Status metadata")]
public class DWSpectrumIntegratorTests
{
    [Fact]
    public async Task The_media_servers_cameras_are_synced_linked_and_its_actions_reach_the_server()
    {
        using var server = new StandInMediaServer(0, "admin", "secret", "Lobby", "Yard", "Gate");
        await using var web = new SignedInWebServer();
        var (client, id, door) = await AddRecorder(web, server.Address, "secret", type: 3);
        using (client)
        {
            var groups = JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Groups"));
            Assert.Equal("Recorder=server-1", string.Join(",", groups["groups"]!.Select(e => $"{e["key"]}={e["value"]}")));
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{\"Groups\":[\"server-1\"]}"));
            Assert.True(sync.IsSuccessStatusCode, await sync.Content.ReadAsStringAsync());

            var cameras = (JArray)JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Cameras/All"))["results"]!;
            Assert.Equal(["Gate", "Lobby", "Yard"], cameras.Select(e => (string)e["name"]!).Order());
            var lobby = (int)cameras.Single(e => (string)e["name"]! == "Lobby")["id"]!;
            var link = await client.PostAsync($"/api/Doors/{door}/Cameras/{lobby}", Json("{\"IsPrimary\":true}"));
            Assert.True(link.IsSuccessStatusCode, await link.Content.ReadAsStringAsync());

            var snapshot = await client.GetAsync($"/api/Cameras/{lobby}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            Assert.Equal(StandInMediaServer.Snapshot(1), await snapshot.Content.ReadAsByteArrayAsync());

            var preset = await client.PostAsync($"/api/Cameras/{lobby}/Presets", Json("{\"Name\":\"Entrance\"}"));
            Assert.True(preset.IsSuccessStatusCode, await preset.Content.ReadAsStringAsync());
            var token = (string)JObject.Parse(await preset.Content.ReadAsStringAsync())["sourceId"]!;
            Assert.Equal("Entrance", server.Presets[token]);

            var ticket = JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/StreamCredential"));
            Assert.StartsWith("ticket-", (string)ticket["token"]!);
        }
    }
}
