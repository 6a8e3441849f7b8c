using Newtonsoft.Json.Linq;
using NLog;
using ProtectorNet.Config.Common;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The log viewer reads the last lines of the web server's log, written through the web server's
    /// nlog.config into its installed folder.
    /// </summary>
    public class SystemManagerLogTests
    {
        [Fact]
        public async Task ReadsTheLastLinesOfTheWebServerLog()
        {
            var webServer = new DeployedPathLocator().WebServerPath;
            // On a fresh checkout nothing has made the folder yet.
            Directory.CreateDirectory(Path.Combine(webServer, "Logs"));
            File.Delete(Path.Combine(webServer, "Logs", "WebServer.log"));
            // The web server's nlog.config, ${basedir} being the web server's folder of the installed layout.
            var config = File.ReadAllText(Path.Combine(SystemManagerHost.StubsDir, "..", "ProtectorNet.App.Deployed", "nlog.config"));
            using (var logs = new LogFactory())
            {
                logs.Setup().LoadConfigurationFromXml(config.Replace("${basedir}", webServer));
                var log = logs.GetLogger("WebServer");
                for (var i = 1; i <= 30; i++)
                    log.Info($"line {i}");
            }
            using var host = new SystemManagerHost();
            using var client = await host.SignedIn();

            var response = JObject.Parse(await client.GetStringAsync("/api/Logs/WebServer/WebServer/20"));

            var lines = ((string)response["logFile"]).Split("\r\n");
            Assert.Equal(20, lines.Length);
            Assert.EndsWith("|WebServer|line 30", lines[0].TrimEnd());
            Assert.EndsWith("|WebServer|line 11", lines[^1].TrimEnd());
            Assert.Equal(30, (long)response["lineCount"]);
        }
    }
}
