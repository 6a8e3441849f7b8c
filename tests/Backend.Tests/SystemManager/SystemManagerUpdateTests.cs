using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// A software update is uploaded, read and installed through the RAUC command line (here the
    /// rauc stand-in of stubs/SystemTools, whose bundle is a text of key=value lines), and the
    /// appliance restarts once it is installed.
    /// </summary>
    public class SystemManagerUpdateTests
    {
        [Fact]
        public async Task UploadsAndInstallsAnUpdateThenReboots()
        {
            using var host = new SystemManagerHost();
            using var client = await host.SignedIn();

            var bundle = new ByteArrayContent(Encoding.ASCII.GetBytes("compatible=appliance\nversion=9.1.2\nbuild=77\ndescription=Test vendor\n"));
            var form = new MultipartFormDataContent { { bundle, "uploadFile", "update.raucb" } };
            var upload = await client.PostAsync("/api/Update/Upload", form);
            Assert.True(upload.IsSuccessStatusCode, await upload.Content.ReadAsStringAsync());
            var file = JObject.Parse(await upload.Content.ReadAsStringAsync());
            Assert.Equal("9.1.2", (string)file["version"]);

            var install = await client.PostAsync($"/api/Update/Install/{file["id"]}", null);
            Assert.Equal(HttpStatusCode.OK, install.StatusCode);
            // The install runs in the background and restarts the appliance when rauc reports it done.
            for (var i = 0; i < 50 && !host.ToolCalls().Any(c => c.StartsWith("reboot")); i++)
                await Task.Delay(100);
            Assert.Contains(host.ToolCalls(), c => c.StartsWith("rauc install "));
            Assert.Contains(host.ToolCalls(), c => c.StartsWith("reboot"));
        }
    }
}
