using System.Net;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Stubs.PanelStandIn;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// A door's live status (GET /api/Doors/{id}/Status) as its panel (the stand-in, logged in to the comm server)
    /// reports it.
    /// </summary>
    [Collection("Status metadata")]
    public class DoorStatusTests
    {
        [Fact]
        public async Task ADoorForcedOpenAtItsPanelShowsItInItsStatus()
        {
            await using var web = new SignedInWebServer();
            // AddSite and TwoDoorPanel come from PanelsTests through the static using.
            var (_, siteId) = await AddSite(web);
            // Binding port 0 lets the OS pick a free port. It is released again so the comm server
            // can listen on it through configuration.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The derived factory is a host of its own, with the comm server listening on the
            // chosen port.
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(
                new Dictionary<string, string?> { ["Gen1Controllers:Communication:TCP:ListenPort"] = port.ToString() })));
            using var client = factory.CreateClient();
            // The cookie is made for the derived factory, because the client talks to that host
            // and not to web.Factory.
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            var panelId = (int)JObject.Parse(await (await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0050C20000B1"))).Content.ReadAsStringAsync())["id"]!;
            const string aesKey = "0123456789ABCDEF0123456789ABCDEF";
            int doorId, doorIndex;
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                (await db!.Panels.SingleAsync(a => a.Id == panelId)).AesKey = aesKey;
                await db.SaveChangesAsync();
                // The door with the lowest IndexOnPanel is used. Its index is assumed to be set.
                var door = await db.Doors.Where(a => a.ParentPanelId == panelId).OrderBy(a => a.IndexOnPanel).FirstAsync();
                (doorId, doorIndex) = (door.Id, door.IndexOnPanel!.Value);
            }
            using var standIn = new StandInPanel(new StandInOptions
            {
                Port = port, Mac = "0050C20000B1", PanelId = (uint)panelId, AesKey = aesKey,
                Tables = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N")),
            }, TextWriter.Null);
            await standIn.ConnectAsync();
            // RunAsync is not awaited and keeps serving the connection in the background.
            _ = standIn.RunAsync();
            var until = DateTime.UtcNow.AddSeconds(60);
            // Waits up to 60 s for the login. A failed login shows up in the final assertion, not
            // here.
            while (!standIn.LoggedIn && DateTime.UtcNow < until)
                await Task.Delay(200);

            await standIn.HandleConsoleAsync($"forced {doorId} {doorIndex}");
            until = DateTime.UtcNow.AddSeconds(60);
            // "{}" has no position, so the loop requests the status at least once.
            string status = "{}";
            while ((int?)JObject.Parse(status)["position"] != (int)DoorStatus.Forced_Open && DateTime.UtcNow < until)
            {
                await Task.Delay(200);
                status = await (await client.GetAsync($"/api/Doors/{doorId}/Status")).Content.ReadAsStringAsync();
            }

            // The last status text is the failure message, so a timeout shows what the server last
            // reported.
            Assert.True((int?)JObject.Parse(status)["position"] == (int)DoorStatus.Forced_Open, status);
        }
    }
}
