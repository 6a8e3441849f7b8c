/*
 * Tests the web server's health endpoints on a fresh test server, with each request signed in
 * through the system administrator cookie of tenant Guid.Empty. The first test saves two alarm
 * panels in the tenant's database and gives only the first a live status, set online, in the
 * status tracker. It then checks that /api/Health/Devices counts one healthy and one warning and
 * lists only the untracked panel, with an Offline issue. The second test loads the tenant's health
 * settings, saves a database size threshold with PUT and reads it back with GET.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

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
            // Disposing at the end of the test releases both the factory and the test server it
            // was built on.
            await using var web = new SignedInWebServer();
            var services = web.Factory.Services;
            int online, offline;
            // Guid.Empty is the tenant id the sysadmin cookie carries in its TenantId claim, so
            // the rows saved here are in the database the signed-in requests read.
            using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // InTrial fills in the customer's licence identifiers and licence start date
                // before the customer is saved.
                var customer = SignedInWebServer.InTrial(services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var site = new Site("Site", null, "UTC") { Customer = customer, Partition = new Partition("Partition") { Customer = customer } };
                var first = new AlarmPanel { Name = "Hall", Type = AlarmPanelType.RENBELIX, Site = site };
                var second = new AlarmPanel { Name = "Store", Type = AlarmPanelType.RENBELIX, Site = site };
                db.AlarmPanels.AddRange(first, second);
                // The panels' Id values are assigned by this save and are read only after it.
                await db.SaveChangesAsync();
                (online, offline) = (first.Id, second.Id);
            }
            var features = services.GetRequiredService<IDeviceFeatureCache>();
            // Only the first panel is given a live status; GetOrAdd runs the factory only when no
            // entity exists yet for this tenant, category and id.
            var status = (AlarmPanelStatusEntity)services.GetRequiredService<IStatusTracker>().GetOrAdd(Guid.Empty, StatusEntityCategory.AlarmPanel, online,
                _ => new AlarmPanelStatusEntity(Guid.Empty, online, 1, "hall", "RENBELIX", new LocalTimeProvider(), features));
            // Online is the one state changed from the new entity's defaults, and it is what the
            // healthy count of 1 comes from.
            status.Connection = ConnectionStatus.Online;

            using var client = web.Factory.CreateClient();
            // This cookie signs the request in; it must be added before the first request is sent.
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            var response = await client.GetAsync("/api/Health/Devices");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var result = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal(1, (int)result["healthy"]!);
            // The panel with no tracked status is the one counted as a warning.
            Assert.Equal(1, (int)result["warning"]!);
            // Only the device with an issue is listed in results, so there is exactly one entry
            // and it is the second panel.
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
            // The manager must hold the tenant's settings before the PUT, because the saved
            // threshold replaces that tenant's default.
            await services.GetRequiredService<IHealthSettingsManager>().LoadTenant(Guid.Empty);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // The request body gives the issue type by its name, but GET answers it as a number,
            // which is why the lookup below compares against the enum's int value.
            var put = await client.PutAsync("/api/HealthSettings/TenantDatabaseSize", new StringContent(
                "{\"Id\":\"TenantDatabaseSize\",\"Enabled\":true,\"WarningValue\":1,\"CriticalValue\":95}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);

            var settings = JObject.Parse(await client.GetStringAsync("/api/HealthSettings"));
            // Assert.Single with a predicate also fails if the list holds the database size
            // setting twice.
            var size = Assert.Single((JArray)settings["results"]!, e => (int)e["id"]! == (int)HealthIssueType.TenantDatabaseSize);
            Assert.Equal(1, (int)size["warningValue"]!);
            Assert.Equal(95, (int)size["criticalValue"]!);
        }
    }
}
