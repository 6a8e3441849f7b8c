using System.Net;
using System.Text;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Native.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using Backend.Tests.Notifications;
using Backend.Tests.WebServer;

namespace Backend.Tests.Status
{
    /// <summary>
    /// The web server's health pages: the devices' health from their live status, and the
    /// tenant's health settings.
    /// </summary>
    [Collection("Status metadata")]
    public class HealthServiceTests
    {
        [Fact]
        public async Task OnlineAlarmPanelIsHealthyAndOneWithoutStatusIsListedOffline()
        {
            await using var web = new SignedInWebServer();
            var services = web.Factory.Services;
            int online, offline;
            using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var site = new Site("Site", null, "UTC") { Customer = customer, Partition = new Partition("Partition") { Customer = customer } };
                var first = new AlarmPanel { Name = "Hall", Type = AlarmPanelType.RENBELIX, Site = site };
                var second = new AlarmPanel { Name = "Store", Type = AlarmPanelType.RENBELIX, Site = site };
                db.AlarmPanels.AddRange(first, second);
                await db.SaveChangesAsync();
                (online, offline) = (first.Id, second.Id);
            }
            var features = services.GetRequiredService<IDeviceFeatureCache>();
            var status = (AlarmPanelStatusEntity)services.GetRequiredService<IStatusTracker>().GetOrAdd(Guid.Empty, StatusEntityCategory.AlarmPanel, online,
                _ => new AlarmPanelStatusEntity(Guid.Empty, online, 1, "hall", "RENBELIX", new LocalTimeProvider(), features));
            status.Connection = ConnectionStatus.Online;

            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            var response = await client.GetAsync("/api/Health/Devices");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var result = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal(1, (int)result["healthy"]!);
            Assert.Equal(1, (int)result["warning"]!);
            var listed = Assert.Single((JArray)result["results"]!);
            Assert.Equal(offline, (int)listed["entityId"]!);
            Assert.Equal("Offline", (string)listed["issues"]![0]!["value"]!);
        }

        /// <summary>
        /// A threshold saved through PUT /api/HealthSettings/{type} over the tenant's default is what
        /// GET /api/HealthSettings reads back.
        /// </summary>
        [Fact]
        public async Task SavedDatabaseSizeThresholdIsReadBack()
        {
            await using var web = new SignedInWebServer();
            var services = web.Factory.Services;
            await services.GetRequiredService<IHealthSettingsManager>().LoadTenant(Guid.Empty);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var put = await client.PutAsync("/api/HealthSettings/TenantDatabaseSize", new StringContent(
                "{\"Id\":\"TenantDatabaseSize\",\"Enabled\":true,\"WarningValue\":1,\"CriticalValue\":95}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);

            var settings = JObject.Parse(await client.GetStringAsync("/api/HealthSettings"));
            var size = Assert.Single((JArray)settings["results"]!, e => (int)e["id"]! == (int)HealthIssueType.TenantDatabaseSize);
            Assert.Equal(1, (int)size["warningValue"]!);
            Assert.Equal(95, (int)size["criticalValue"]!);
        }

        /// <summary>The machine's disk at 40 % (the web server reads the appliance's /data mount, which a test machine lacks).</summary>
        private sealed class DiskAt40 : IServerStats
        {
            public Task<decimal> GetDiskUsage() => Task.FromResult(40m);
            public Task<MemoryInfo?> GetMemoryUsage() => Task.FromResult<MemoryInfo?>(null);
        }

        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// A disk warning threshold of 1 % saved through PUT /api/HealthSettings (the type has no default row) is what the
        /// health tracker reads at the web server's next start: the server issue is raised at /api/Health/Server and the
        /// system administrator is mailed through the customer's SMTP server.
        /// </summary>
        [Fact]
        public async Task ADiskThresholdUnderTheUsageRaisesTheServerIssueAndMailsTheSysadmin()
        {
            using var smtp = new SmtpCatcher();
            await using var web = new SignedInWebServer();
            using (var setup = web.Factory.CreateClient())
            {
                var first = await setup.PostAsync("/api/Customer", Json(
                    "{\"Name\":\"Northwind\",\"ServerAddress\":\"127.0.0.1\",\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"Username\":\"annlee\"," +
                    "\"EmailAddress\":\"ann@example.com\",\"Password\":\"Secret#2024\",\"PasswordConfirmation\":\"Secret#2024\",\"TimeZone\":\"UTC\"," +
                    $"\"Language\":\"en-US\",\"EmailEnableSSL\":false,\"EmailHostAddress\":\"127.0.0.1\",\"EmailHostPort\":{smtp.Port},\"EmailReplyAddress\":\"alerts@example.com\"}}"));
                Assert.True(first.StatusCode == HttpStatusCode.OK, await first.Content.ReadAsStringAsync());
                setup.DefaultRequestHeaders.Add("Cookie", web.Cookie);
                var put = await setup.PutAsync("/api/HealthSettings/ServerLowDiskSpace", Json(
                    $"{{\"Id\":\"ServerLowDiskSpace\",\"Enabled\":true,\"WarningValue\":1,\"WarningActions\":{(int)(HealthActionFlags.Icon | HealthActionFlags.EmailSysAdmins)},\"CriticalValue\":95}}"));
                Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            }

            using var second = new TestWebServer(web.Database);
            await using var next = second.WithWebHostBuilder(host => host.ConfigureTestServices(services =>
            {
                SignedInWebServer.FillUnjoined(services);
                services.AddSingleton<IServerStats>(new DiskAt40());
            }));
            using var client = next.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(next, SignedInWebServer.SysAdmin()));

            var (recipients, _) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal(["ann@example.com"], recipients);
            var issues = (JArray)JObject.Parse(await client.GetStringAsync("/api/Health/Server"))["data"]!;
            var disk = Assert.Single(issues, e => (int)e["type"]! == (int)HealthIssueType.ServerLowDiskSpace);
            Assert.Equal((int)HealthStatus.Warning, (int)disk["status"]!);
            Assert.Equal("40", (string)disk["value"]!);
        }
    }
}
