using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The network settings are this machine's adapters and host name (108), the host name set through
    /// hostnamectl, here the stand-in of stubs/SystemTools; an adapter's address must be an IP address.
    /// </summary>
    public class SystemManagerNetworkTests
    {
        [Fact]
        public async Task ReadsTheNetworkAndSetsTheHostname()
        {
            using var host = new SystemManagerHost();
            using var client = await host.SignedIn();

            var config = JObject.Parse(await client.GetStringAsync("/api/NetworkConfig"));
            Assert.Equal(Environment.MachineName, (string)config["hostName"]);

            var rename = await client.PutAsJsonAsync("/api/NetworkConfig/Hostname", new { Hostname = "appliance-2" });
            Assert.Equal(HttpStatusCode.OK, rename.StatusCode);
            // hostnamectl is started, not awaited.
            for (var i = 0; i < 600 && !host.ToolCalls().Contains("hostnamectl set-hostname appliance-2"); i++)
                await Task.Delay(100);
            Assert.Contains("hostnamectl set-hostname appliance-2", host.ToolCalls());

            var invalid = await client.PutAsJsonAsync("/api/NetworkConfig/001122AABBCC",
                new { IsDHCP = false, IPAddress = "192.168.1.300", SubnetMask = "255.255.255.0" });
            Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
            Assert.Contains("IPAddress", await invalid.Content.ReadAsStringAsync());
        }
    }
}
