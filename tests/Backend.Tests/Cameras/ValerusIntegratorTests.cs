/*
 * Starts a StandInAppServer with three cameras and the password secret, and adds it as an
 * integrator through AddRecorder. The test then checks that the Groups endpoint lists one group,
 * that syncing that group brings in all three cameras, and that a snapshot of the Yard camera
 * matches StandInAppServer.Snapshot(2) byte for byte.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using ProtectorNet.Stubs.ValerusStandIn;
using Backend.Tests.Status;
using static Backend.Tests.Cameras.HikvisionIntegratorTests;

namespace Backend.Tests.Cameras;

// A Valerus application server (its stand-in) added as a video system (type 4), its camera group listed and synced, and a snapshot of one of its
// cameras taken through the Valerus actions (060 ValerusCameraActions on ValerusAPI).
[Collection("Status metadata")]
public class ValerusIntegratorTests
{
    [Fact]
    public async Task The_servers_camera_group_is_synced_and_a_snapshot_comes_from_its_recorder()
    {
        using var server = new StandInAppServer(0, "admin", "secret", "Lobby", "Yard", "Gate");
        await using var web = new SignedInWebServer();
        // AddRecorder comes from HikvisionIntegratorTests through the using static; the third
        // value is not needed here.
        var (client, id, _) = await AddRecorder(web, server.Address, "secret", type: 4);
        using (client)
        {
            var groups = JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Groups"));
            // Groups are joined as key=value pairs, so exactly one group must be listed.
            Assert.Equal("Cameras=group-1", string.Join(",", groups["groups"]!.Select(e => $"{e["key"]}={e["value"]}")));
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{\"Groups\":[\"group-1\"]}"));
            Assert.True(sync.IsSuccessStatusCode, await sync.Content.ReadAsStringAsync());

            var cameras = (JArray)JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Cameras/All"))["results"]!;
            Assert.Equal(["Gate", "Lobby", "Yard"], cameras.Select(e => (string)e["name"]!).Order());
            var yard = (int)cameras.Single(e => (string)e["name"]! == "Yard")["id"]!;

            var snapshot = await client.GetAsync($"/api/Cameras/{yard}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            // The snapshot is compared byte for byte with Snapshot(2).
            Assert.Equal(StandInAppServer.Snapshot(2), await snapshot.Content.ReadAsByteArrayAsync());
        }
    }
}
