/*
 * Runs the web server with its comm server on a free loopback port and connects a StandInPanel
 * whose MAC no panel has. The test waits until the port accepts connections, starts the panel, and
 * then polls the unknown panels list until the MAC appears. It deletes the panel by MAC, expects a
 * second delete to be refused with the validation message, and checks that the list no longer
 * holds it.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using ProtectorNet.Stubs.PanelStandIn;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// Unknown panels (/api/Panels/UnknownPanels): a panel that connects to the comm server with a MAC address no panel
    /// has is listed, then forgotten by its MAC; a MAC that is not listed is refused.
    /// </summary>
    [Collection("Status metadata")]
    public class UnknownPanelsTests
    {
        [Fact]
        public async Task AnUnregisteredPanelThatConnectsIsListedAndForgottenByItsMac()
        {
            await using var web = new SignedInWebServer();
            await AddSite(web);
            // Port 0 asks the operating system for a free port; the listener is stopped straight
            // away so the comm server can bind that number itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // WithWebHostBuilder yields a new factory whose configuration overrides the listen
            // port, so the client and the cookie both come from this factory, not from
            // web.Factory.
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(
                new Dictionary<string, string?> { ["Gen1Controllers:Communication:TCP:ListenPort"] = port.ToString() })));
            using var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            const string mac = "0050C20000A1";
            // The panel's tables go to a new temp path each run, so nothing left over from an
            // earlier run is read.
            using var standIn = new StandInPanel(new StandInOptions
            {
                Port = port, Mac = mac, PanelId = 99, Tables = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N")),
            }, TextWriter.Null);

            // The comm server starts listening in the background once the web server has started.
            var until = DateTime.UtcNow.AddSeconds(60);
            // A probe connect succeeds once the comm server listens; until 60 s have passed a
            // refused connect waits 200 ms and retries, and after that the SocketException escapes
            // and fails the test.
            while (true)
            {
                try { using var probe = new TcpClient(); await probe.ConnectAsync(IPAddress.Loopback, port); break; }
                catch (SocketException) when (DateTime.UtcNow < until) { await Task.Delay(200); }
            }
            await standIn.ConnectAsync();
            // RunAsync is started without awaiting, so the panel keeps talking to the comm server
            // while the test polls the API.
            _ = standIn.RunAsync();
            JToken? listed = null;
            // Polls every 200 ms against the same 60 s deadline; listed stays null if the MAC
            // never appears, and the assertion below reports that.
            while (listed == null && DateTime.UtcNow < until)
            {
                var panels = JObject.Parse(await (await client.GetAsync("/api/Panels/UnknownPanels")).Content.ReadAsStringAsync());
                listed = panels["results"]!.FirstOrDefault(a => (string?)a["macAddress"] == mac);
                await Task.Delay(200);
            }

            Assert.NotNull(listed);
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Panels/UnknownPanels/{mac}")).StatusCode);
            // The MAC is no longer listed, so a second delete of it is refused with BadRequest.
            var again = await client.DeleteAsync($"/api/Panels/UnknownPanels/{mac}");
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Contains(ProtectorNet.Lang.Validation.InvalidPanelMAC, await again.Content.ReadAsStringAsync());
            Assert.DoesNotContain(mac, await (await client.GetAsync("/api/Panels/UnknownPanels")).Content.ReadAsStringAsync());
        }
    }
}
