using Newtonsoft.Json.Linq;
using ProtectorNet.Config.Common;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The log viewer reads the last lines of the web server's log in its installed folder.
    /// </summary>
    public class SystemManagerLogTests
    {
        [Fact]
        public async Task ReadsTheLastLinesOfTheWebServerLog()
        {
            var logs = Directory.CreateDirectory(new DeployedPathLocator().WebServerLogPath).FullName;
            await File.WriteAllLinesAsync(Path.Combine(logs, "WebServer.log"), Enumerable.Range(1, 30).Select(i => $"line {i}"));
            using var host = new SystemManagerHost();
            using var client = await host.SignedIn();

            var response = JObject.Parse(await client.GetStringAsync("/api/Logs/WebServer/WebServer/20"));

            var lines = ((string)response["logFile"]).Split("\r\n");
            Assert.Equal(20, lines.Length);
            Assert.Equal("line 30", lines[0]);
            Assert.Equal("line 11", lines[^1]);
            Assert.Equal(30, (long)response["lineCount"]);
        }
    }
}
