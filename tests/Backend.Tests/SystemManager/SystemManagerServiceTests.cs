using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.Native.Abstract.Services;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// System information and service control go through the systemd units (108), here the
    /// systemctl stand-in of stubs/SystemTools.
    /// </summary>
    // Not beside the backup tests, whose restores stop the web server's unit for a while.
    [Collection("System Manager services")]
    public class SystemManagerServiceTests
    {
        [Fact]
        public async Task ReadsTheServicesAndRestartsTheWebServer()
        {
            using var host = new SystemManagerHost();
            using var client = await host.SignedIn();

            var info = JObject.Parse(await client.GetStringAsync("/api/SystemInfo"));
            var services = info["services"].ToDictionary(s => (ServiceCategory)(int)s["serviceType"], s => (ServiceStatus)(int)s["status"]);
            Assert.Equal(ServiceStatus.Running, services[ServiceCategory.WebServer]);
            Assert.Contains(ServiceCategory.Database, services.Keys);

            var restart = await client.PostAsync("/api/SystemInfo/RestartService/WebServer", null);
            Assert.Equal(HttpStatusCode.OK, restart.StatusCode);
            // systemctl is started, not awaited.
            for (var i = 0; i < 600 && !host.ToolCalls().Contains("systemctl restart webserver"); i++)
                await Task.Delay(100);
            Assert.Contains("systemctl restart webserver", host.ToolCalls());
        }

        /// <summary>
        /// The system settings are kept in the tenants file, where the next start finds them.
        /// </summary>
        [Fact]
        public async Task KeepsTheSystemSettingsOverARestart()
        {
            var settings = new Dictionary<string, string> { ["TenantsFile"] = Path.Combine(Directory.CreateTempSubdirectory("sysman-settings").FullName, "tenants.json") };
            using (var host = new SystemManagerHost { Settings = settings })
            using (var client = await host.SignedIn())
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/SystemInfo/Settings", new
                {
                    ServerAddress = "10.0.0.5", DealerName = "Acme Security", DealerPhone = "5550100123", DealerSite = "acme.example", DealerEmail = "sales@acme.example"
                })).StatusCode);

            using var restarted = new SystemManagerHost { Settings = settings };
            var shown = JObject.Parse(await (await restarted.SignedIn()).GetStringAsync("/api/SystemInfo/Settings"));
            Assert.Equal(new[] { "10.0.0.5", "Acme Security", "5550100123", "acme.example", "sales@acme.example" },
                new[] { "serverAddress", "dealerName", "dealerPhone", "dealerSite", "dealerEmail" }.Select(a => (string)shown[a]));
        }
    }
}
