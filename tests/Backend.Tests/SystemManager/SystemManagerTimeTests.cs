/*
 * Checks that the time settings report NTP as enabled and that an NTP sync restarts
 * systemd-timesyncd and writes the system time to the hardware clock, both seen in the host's
 * recorded tool calls.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The time settings go through timedatectl (108), here the stand-in of stubs/SystemTools.
    /// </summary>
    public class SystemManagerTimeTests
    {
        [Fact]
        public async Task ReadsNtpAndSyncsTheClock()
        {
            using var host = new SystemManagerHost();
            using var client = await host.SignedIn();

            var settings = JObject.Parse(await client.GetStringAsync("/api/Settings"));
            Assert.True((bool)settings["ntpEnabled"]);

            var sync = await client.PutAsync("/api/Settings/SyncNTP", null);
            // The response body is passed as the assertion message, so a failure shows the
            // server's error.
            Assert.True(sync.IsSuccessStatusCode, await sync.Content.ReadAsStringAsync());
            // Unlike the hostname and restart calls elsewhere, these are checked right after the
            // response, with no polling.
            Assert.Contains("systemctl restart systemd-timesyncd", host.ToolCalls());
            Assert.Contains("hwclock -w", host.ToolCalls());
        }
    }
}
