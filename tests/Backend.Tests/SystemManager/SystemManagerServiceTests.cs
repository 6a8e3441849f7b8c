using System.Net;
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
    }
}
