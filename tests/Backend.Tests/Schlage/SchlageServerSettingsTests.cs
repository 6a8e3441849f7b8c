using ProtectorNet.Config.Common;

namespace Backend.Tests.Schlage
{
    /// <summary>
    /// The Schlage Server's options come from its own appsettings.json through the settings manager.
    /// It changes the process's working directory, which the web test hosts read (their
    /// MvcTestingAppManifest.json), so it runs alone.
    /// </summary>
    [Collection("Working directory")]
    public class SchlageServerSettingsTests
    {
        [Fact]
        public void PortComesFromTheSchlageServerSettingsFile()
        {
            var root = Directory.CreateTempSubdirectory("schlage-settings").FullName;
            Directory.CreateDirectory(Path.Combine(root, "App.SchlageServer"));
            File.WriteAllText(Path.Combine(root, "App.SchlageServer", "appsettings.json"),
                """{ "Kestrel": { "Endpoints": { "HttpsInlineCertFile": { "Url": "https://127.0.0.1:7211", "Certificate": { "Path": "schlage.pfx" } } } } }""");

            // The debug layout takes its root from the working directory once, when it is made.
            var previous = Directory.GetCurrentDirectory();
            DebugPathLocator locator;
            Directory.SetCurrentDirectory(Path.Combine(root, "App.SchlageServer"));
            try { locator = new DebugPathLocator(); }
            finally { Directory.SetCurrentDirectory(previous); }

            var options = new FileSettingsManager(locator).LoadSchlageServer();

            Assert.Equal(7211, options.Port);
            Assert.Equal("schlage.pfx", options.CertPath);
        }
    }

    [CollectionDefinition("Working directory", DisableParallelization = true)]
    public class WorkingDirectoryCollection { }
}
