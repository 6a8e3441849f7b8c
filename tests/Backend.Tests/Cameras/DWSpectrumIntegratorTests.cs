/*
 * Tests a media-server video system (integrator type 3) against a simulated server running in the
 * test process. The first test adds it through AddRecorder from HikvisionIntegratorTests. It then
 * lists the server as the one group, syncs that group and links a camera to a door. Finally it
 * calls the snapshot, preset and stream-credential actions and checks each against the simulation.
 * The second test builds an action plan whose login step yields a token that the next step sends
 * to the server, fires the plan through a web trigger, and waits for the server to count one
 * login.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.MultiTenant.Database;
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
        // Type 3 selects this kind of video system; AddRecorder also seeds the partition and door
        // and returns a signed-in client.
        var (client, id, door) = await AddRecorder(web, server.Address, "secret", type: 3);
        using (client)
        {
            var groups = JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Groups"));
            // The server appears as a single group, written here as key=value.
            Assert.Equal("Recorder=server-1", string.Join(",", groups["groups"]!.Select(e => $"{e["key"]}={e["value"]}")));
            // The sync is limited to the group id listed above.
            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", Json("{\"Groups\":[\"server-1\"]}"));
            Assert.True(sync.IsSuccessStatusCode, await sync.Content.ReadAsStringAsync());

            var cameras = (JArray)JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Cameras/All"))["results"]!;
            // All three cameras are synced, compared in name order.
            Assert.Equal(["Gate", "Lobby", "Yard"], cameras.Select(e => (string)e["name"]!).Order());
            var lobby = (int)cameras.Single(e => (string)e["name"]! == "Lobby")["id"]!;
            var link = await client.PostAsync($"/api/Doors/{door}/Cameras/{lobby}", Json("{\"IsPrimary\":true}"));
            Assert.True(link.IsSuccessStatusCode, await link.Content.ReadAsStringAsync());

            var snapshot = await client.GetAsync($"/api/Cameras/{lobby}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            // The snapshot body equals the simulation's image for the first camera.
            Assert.Equal(StandInMediaServer.Snapshot(1), await snapshot.Content.ReadAsByteArrayAsync());

            var preset = await client.PostAsync($"/api/Cameras/{lobby}/Presets", Json("{\"Name\":\"Entrance\"}"));
            Assert.True(preset.IsSuccessStatusCode, await preset.Content.ReadAsStringAsync());
            // Saving the preset returns its sourceId, the token under which the server recorded
            // the preset's name.
            var token = (string)JObject.Parse(await preset.Content.ReadAsStringAsync())["sourceId"]!;
            Assert.Equal("Entrance", server.Presets[token]);

            var ticket = JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/StreamCredential"));
            Assert.StartsWith("ticket-", (string)ticket["token"]!);
        }
    }

    /// <summary>
    /// The automation's DW login (008 DWAuthAction) in a web-triggered plan: it takes the server time and makes the digest
    /// token, and the plan's next step sends it to the server's older interface, which accepts it.
    /// </summary>
    [Fact]
    public async Task A_plans_DW_login_makes_a_token_the_server_accepts()
    {
        using var server = new StandInMediaServer(0, "admin", "secret", "Lobby");
        await using var web = new SignedInWebServer();
        // A derived factory with the embedded vendor services; every later call here goes to it,
        // not to web.Factory.
        var factory = web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));
        var client = factory.CreateClient();
        // First run creates the customer and its partition in the empty database; the session
        // cookie is then made on the derived factory for a system administrator.
        await Auth.SignInWebTests.FirstRun(client);
        client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
        int partitionId;
        // Reads back the partition that first run created, for use by the plan and the trigger.
        using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            partitionId = (await db.Partitions.FirstAsync()).Id;

        var plan = await client.PostAsJsonAsync("/api/ActionPlans", new { Name = "DW", PlanType = "Trigger", PartitionId = partitionId, HighSecurity = false });
        var planId = (int)JObject.Parse(await plan.Content.ReadAsStringAsync())["id"]!;
        // Plan contents: a login step with the server's address and credentials, then an HTTP GET
        // that puts the login's LastResult.AuthToken into the auth query parameter.
        var contents = $$"""
            { "Action": { "_Type": "DWAuth", "Parameters": { "Address": "{{server.Address}}", "Username": "admin", "Password": "secret" },
                "Then": { "_Type": "HttpRequest", "Parameters": { "Address": "{{server.Address}}/ec2/getMediaServersEx?auth=@{LastResult.AuthToken}",
                    "Method": "GET", "ContentType": "String", "Body": "" } } } }
            """;
        // The plan's steps are stored as its Contents property.
        Assert.True((await client.PutAsJsonAsync($"/api/ActionPlans/{planId}", new { Properties = new[] { new { Name = "Contents", Value = contents } } })).IsSuccessStatusCode);
        // A web trigger that runs the plan on POST /hooks/dw with no authentication.
        var trigger = await client.PostAsJsonAsync("/api/Triggers", new
        {
            Name = "DW", TriggerType = "Web", PartitionId = partitionId, ActionPlanId = planId, Logging = "Info",
            WebRoute = "hooks/dw", WebMethod = "POST", WebAuthType = "None",
        });
        Assert.True(trigger.IsSuccessStatusCode, await trigger.Content.ReadAsStringAsync());

        // A fresh client without the cookie calls the hook; the plan may finish after the reply,
        // so the login count is polled.
        Assert.Equal(HttpStatusCode.OK, (await factory.CreateClient().PostAsync("/hooks/dw", new StringContent(""))).StatusCode);
        var until = DateTime.UtcNow.AddSeconds(60);
        // Waits up to 60 s for a login to arrive, then requires exactly one.
        while (server.LegacyLogins == 0 && DateTime.UtcNow < until)
            await Task.Delay(200);
        Assert.Equal(1, server.LegacyLogins);
    }
}
