using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Newtonsoft.Json.Linq;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Stubs.HikvisionStandIn;
using Backend.Tests.Status;

namespace Backend.Tests.Cameras
{
    /// <summary>
    /// A Hikvision recorder (the ISAPI stand-in, Digest auth) added as a video system through
    /// /api/CameraIntegrators, synced, its cameras listed and a snapshot taken through the camera actions.
    /// </summary>
    public class HikvisionIntegratorTests
    {
        private class NoSignIn(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
        {
            protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());
        }

        private static WebApplicationFactory<App.WebServer.Program> Cameras(SignedInWebServer web) =>
            web.Factory.WithWebHostBuilder(builder => builder
                .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["FeatureManagement:Cameras"] = "true"
                }))
                .ConfigureTestServices(services =>
                {
                    services.TryAddSingleton(Unjoined<ILicenseManager>.Create());
                    services.TryAddSingleton(Unjoined<IPanelDataManager>.Create());
                    // The controllers also name the API-key schemes, which join with sign-in.
                    services.AddAuthentication().AddScheme<AuthenticationSchemeOptions, NoSignIn>("apikey", null)
                        .AddScheme<AuthenticationSchemeOptions, NoSignIn>("odysseykey", null);
                }));

        /// <summary>
        /// The recorder as POST /api/CameraIntegrators stores it (password Base64), written straight to
        /// the tenant database: that route saves through the admin activity factory, which joins with sign-in.
        /// </summary>
        private static async Task<int> AddRecorder(WebApplicationFactory<App.WebServer.Program> factory, string address, string password)
        {
            using var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 };
            var integrator = new ThirdPartyCameraIntegrator
            {
                Name = "Recorder", IntegratorType = CameraIntegratorType.Hikvision, Address = address, Username = "admin",
                Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)), TimeZone = "UTC", PlaybackSync = 10,
                Partition = new Partition("Partition") { Customer = customer },
            };
            db.CameraIntegrators.Add(integrator);
            await db.SaveChangesAsync();
            return integrator.Id;
        }

        [Fact]
        public async Task SyncListsTheRecordersCamerasAndASnapshotComesFromIt()
        {
            using var recorder = new StandInRecorder(0, "admin", "secret", "Lobby", "Yard", "Gate");
            await using var web = new SignedInWebServer();
            var factory = Cameras(web);
            using var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            var id = await AddRecorder(factory, recorder.Address, "secret");

            var sync = await client.PostAsync($"/api/CameraIntegrators/{id}/Sync", new StringContent("{}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, sync.StatusCode);

            // Synced cameras start disabled, so the integrator's full list shows them.
            var list = JObject.Parse(await client.GetStringAsync($"/api/CameraIntegrators/{id}/Cameras/All"));
            var cameras = ((JArray)list.GetValue("results", StringComparison.OrdinalIgnoreCase)!).Cast<JObject>().ToList();
            Assert.Equal(["Gate", "Lobby", "Yard"], cameras.Select(e => (string)e.GetValue("name", StringComparison.OrdinalIgnoreCase)!).OrderBy(e => e));

            var lobby = cameras.First(e => (string)e.GetValue("name", StringComparison.OrdinalIgnoreCase)! == "Lobby");
            var snapshot = await client.GetAsync($"/api/Cameras/{(int)lobby.GetValue("id", StringComparison.OrdinalIgnoreCase)!}/Snapshot");
            Assert.Equal(HttpStatusCode.OK, snapshot.StatusCode);
            var image = await snapshot.Content.ReadAsByteArrayAsync();
            Assert.Equal(StandInRecorder.Png(16, 16, 70, 205, 128), image);
        }

        [Fact]
        public async Task WrongPasswordFailsTheSyncWithTheIntegratorsError()
        {
            using var recorder = new StandInRecorder(0, "admin", "secret", "Lobby");
            await using var web = new SignedInWebServer();
            var factory = Cameras(web);
            using var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            var id = await AddRecorder(factory, recorder.Address, "wrong");

            var failure = await Assert.ThrowsAsync<SyncronizeFailedException>(() =>
                client.PostAsync($"/api/CameraIntegrators/{id}/Sync", new StringContent("{}", Encoding.UTF8, "application/json")));
            Assert.Equal("Failed to syncronize with integrator. Error Code: InternalError", failure.Message);
        }
    }
}
