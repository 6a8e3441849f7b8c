/*
 * Tests the update flow. One test uploads a bundle of key=value lines, checks the version read
 * from it, installs it, and waits for a rauc install call and then a reboot among the recorded
 * tool calls. The other starts a separate update-feed process on a free loopback port, points the
 * host's Update:Server setting at it, waits until the port accepts connections, and checks the
 * release and beta versions and the release changelog.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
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

            // The bundle's text gives the version 9.1.2 that the upload response must report.
            var bundle = new ByteArrayContent(Encoding.ASCII.GetBytes("compatible=appliance\nversion=9.1.2\nbuild=77\ndescription=Test vendor\n"));
            // The part is named "uploadFile" with the file name "update.raucb".
            var form = new MultipartFormDataContent { { bundle, "uploadFile", "update.raucb" } };
            var upload = await client.PostAsync("/api/Update/Upload", form);
            Assert.True(upload.IsSuccessStatusCode, await upload.Content.ReadAsStringAsync());
            var file = JObject.Parse(await upload.Content.ReadAsStringAsync());
            Assert.Equal("9.1.2", (string)file["version"]);

            // The install is addressed by the id returned in the upload response.
            var install = await client.PostAsync($"/api/Update/Install/{file["id"]}", null);
            Assert.Equal(HttpStatusCode.OK, install.StatusCode);
            // The install runs in the background and restarts the appliance when rauc reports it done.
            for (var i = 0; i < 600 && !host.ToolCalls().Any(c => c.StartsWith("reboot")); i++)
                await Task.Delay(100);
            // By the time a reboot has been seen, the install call must also have been recorded.
            Assert.Contains(host.ToolCalls(), c => c.StartsWith("rauc install "));
            Assert.Contains(host.ToolCalls(), c => c.StartsWith("reboot"));
        }

        [Fact]
        public async Task ListsTheUpdatesOfTheFeedWithTheirChangelog()
        {
            // The update site's stand-in (stubs/UpdateFeed) on a free port of 127.0.0.1.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Binding port 0 makes the OS assign a free port, which is read and then released so
            // the feed process can bind it.
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The feed's serve script takes the port as its only argument.
            using var feed = Process.Start(Path.Combine(SystemManagerHost.StubsDir, "UpdateFeed", "serve"), port.ToString());
            try
            {
                // Update:Server must be set before the host is created, since it is passed through
                // the host's settings.
                using var host = new SystemManagerHost { Settings = { ["Update:Server"] = $"http://127.0.0.1:{port}" } };
                using var client = await host.SignedIn();
                // The feed starts on its own, so the test waits up to about a minute for the port
                // to accept connections before querying.
                for (var i = 0; i < 600 && !await Listening(port); i++)
                    await Task.Delay(100);

                var updates = JObject.Parse(await client.GetStringAsync("/api/Update"));
                Assert.Equal("9.1.2", (string)updates["releaseVersion"]);
                // releaseNewer is true because the feed's release 9.1.2 counts as newer than what
                // the host reports as installed.
                Assert.True((bool)updates["releaseNewer"]);
                Assert.Equal("9.2.0", (string)updates["betaVersion"]);

                var changelog = await client.GetStringAsync("/api/Update/Changelog/release");
                Assert.Contains("9.1.2", changelog);
            }
            finally
            {
                // The feed is killed in finally so a failed assertion does not leave the process
                // running.
                feed.Kill();
            }
        }

        /// <summary>
        /// Returns true once a TCP connect to the loopback port succeeds; a refused connection
        /// shows up as a SocketException and returns false.
        /// </summary>
        private static async Task<bool> Listening(int port)
        {
            using var client = new TcpClient();
            try { await client.ConnectAsync(IPAddress.Loopback, port); return true; }
            catch (SocketException) { return false; }
        }
    }
}
