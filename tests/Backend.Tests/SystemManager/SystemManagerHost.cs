using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Backend.Tests.Status;
using ProtectorNet.Config.Common;
using ProtectorNet.Lockset.Schlage.Common;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The System Manager started through its Program and Startup, with its administrators in a file
    /// of its own (first one "admin" / "changeme"), the stand-ins of stubs/SystemTools first on PATH
    /// recording into a folder of its own.
    /// </summary>
    public sealed class SystemManagerHost : WebApplicationFactory<App.SystemManager.Program>
    {
        /// <summary>
        /// One folder for the whole test run: the stand-ins read it from this process's environment.
        /// </summary>
        public static string ToolsDir { get; } = Directory.CreateTempSubdirectory("sysman-tools").FullName;
        /// <summary>
        /// The stand-ins' folder, stubs/ of the repository.
        /// </summary>
        public static string StubsDir { get; }
        private readonly string _adminsFile = Path.Combine(Directory.CreateTempSubdirectory("sysman-admins").FullName, "Administrators.json");

        static SystemManagerHost()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "SystemTools")))
                dir = dir.Parent;
            StubsDir = Path.Combine(dir.FullName, "stubs");
            var tools = Path.Combine(StubsDir, "SystemTools");
            var path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(tools))
                Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("SYSTEM_TOOLS_DIR", ToolsDir);
            // The installed layout has the System Manager's own folder, where its settings files go.
            Directory.CreateDirectory(new DeployedPathLocator().SysManagerConfigPath);
        }

        /// <summary>
        /// Services of the test's replacing those of the program (the web server's settings).
        /// </summary>
        public Action<IServiceCollection> Services { get; init; } = _ => { };

        /// <summary>
        /// Settings of the test's over those of the program's settings file.
        /// </summary>
        public Dictionary<string, string> Settings { get; init; } = new();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(Settings));
            builder.UseSetting("Administrators:File", _adminsFile);
            builder.UseSetting("Administrators:InitialUsername", "admin");
            builder.UseSetting("Administrators:InitialPassword", "changeme");
            builder.ConfigureTestServices(services =>
            {
                // The Engage cloud (085's EngageCloudService), which the tenant service takes for
                // its device sync and which the program registers once it builds.
                Services(services);
            });
        }

        public async Task<HttpClient> SignedIn(string username = "admin", string password = "changeme")
        {
            var client = CreateClient();
            var response = await client.PostAsJsonAsync("/auth", new { UserName = username, Password = password });
            response.EnsureSuccessStatusCode();
            return client;
        }

        public string[] ToolCalls() =>
            File.Exists(Path.Combine(ToolsDir, "calls.log")) ? File.ReadAllLines(Path.Combine(ToolsDir, "calls.log")) : [];

        /// <summary>
        /// Waits (60 s at most) until the tool calls after the first <paramref name="before"/> stop the web server and
        /// then start it: the program starts systemctl and does not wait for it.
        /// </summary>
        public async Task<bool> WebServerStoppedAndStartedSince(int before)
        {
            bool Done() => ToolCalls().Skip(before).SkipWhile(a => a != "systemctl stop webserver").Contains("systemctl start webserver");
            for (var i = 0; i < 600 && !Done(); i++)
                await Task.Delay(100);
            return Done();
        }
    }
}
