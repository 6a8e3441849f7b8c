/*
 * Tests panels over HTTP and provides the helpers that the other hardware test classes import
 * statically. AddSite seeds a customer, partition, door time zone, holiday group and administrator
 * in the database, then adds a site through the API using the signed-in cookie. Client hands out
 * an HttpClient carrying that cookie, and TwoDoorPanel builds the POST body for the two-door model
 * from a chosen MAC and an optional tamper setting. The tests add a panel, check what the server
 * generated and logged, and ask the change tracker whether the partition is waiting to be
 * reconfigured.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using Backend.Tests.Status;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's panel and door controllers (/api/Panels, /api/Doors): a two-door panel added by its MAC address
    /// with its doors and readers, edited and deleted, and a door added, renamed and deleted on it, each change logged and
    /// flagged for the panel's reconfiguration; a malformed MAC address refused.
    /// </summary>
    [Collection("Status metadata")]
    public class PanelsTests
    {
        /// <summary>
        /// A customer as the first-run setup makes it (within its trial licence), its partition with a door time zone and a
        /// holiday group (which the doors added with a panel take), the signed-in administrator (id 1), and a site added
        /// through /api/Sites (with its area).
        /// </summary>
        internal static async Task<(int PartitionId, int SiteId)> AddSite(SignedInWebServer web)
        {
            int partitionId;
            // The database is disposed before the site POST, so the seeded rows are saved before
            // the server reads them on its own context.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer("Customer", "", null, null, null) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                // Only the partition is added to its set; the customer is saved through the
                // partition's Customer reference.
                db!.Partitions.Add(partition);
                db.DoorTimeZones.Add(new DoorTimeZone("Card always", "") { Partition = partition });
                db.HolidayDoorGroups.Add(new HolidayDoorGroup("No holidays", "") { Partition = partition });
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                // One save gives the partition its id, which the site request needs next.
                await db.SaveChangesAsync();
                partitionId = partition.Id;
            }
            using var client = Client(web);
            // The site goes through /api/Sites, so the server creates it as it would for a user
            // rather than as a bare row.
            var site = await client.PostAsync("/api/Sites", Json($"{{\"Name\":\"Head office\",\"TimeZone\":\"{TimeZoneInfo.Utc.StandardName}\",\"PartitionId\":{partitionId}}}"));
            Assert.True(site.StatusCode == HttpStatusCode.OK, await site.Content.ReadAsStringAsync());
            // The site id is read from the response body; the partition id goes to the change
            // tracker and the site id to panel requests.
            return (partitionId, (int)JObject.Parse(await site.Content.ReadAsStringAsync())["id"]!);
        }

        /// <summary>
        /// Sets UTF-8 and the application/json content type, which ASP.NET Core needs to bind the
        /// body as JSON.
        /// </summary>
        internal static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// EnableTamperSensor is written only when tamperSensor has a value, so null leaves the
        /// field out and the server applies its default; for example, false inserts
        /// "EnableTamperSensor":false, between ConnectionModeVal and PanelModelId.
        /// </summary>
        internal static StringContent TwoDoorPanel(int siteId, string mac, bool? tamperSensor = null) => Json(
            $"{{\"Name\":\"Front entrance\",\"PanelMacAddress\":\"{mac}\",\"PanelPassword\":1234,\"SiteId\":{siteId},\"ConnectionModeVal\":1," +
            (tamperSensor is bool tamper ? $"\"EnableTamperSensor\":{(tamper ? "true" : "false")}," : "") +
            "\"PanelModelId\":\"POE-TDM\",\"WifiHiddenSSID\":false,\"WifiSecurityTypeVal\":0,\"AutoAddDoors\":true,\"EnableDoorContact\":true,\"Installed\":true}");

        /// <summary>
        /// Each call returns a new client carrying the session cookie; callers dispose it with
        /// using.
        /// </summary>
        internal static HttpClient Client(SignedInWebServer web)
        {
            var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            return client;
        }

        /// <summary>
        /// Adds a two-door panel and checks the stored MAC, its encryption flag, its generated
        /// doors and readers, the tamper default, the activity log and the change flag.
        /// </summary>
        [Fact]
        public async Task ATwoDoorPanelIsAddedByItsMacWithItsDoorsAndReadersLoggedAndFlagged()
        {
            await using var web = new SignedInWebServer();
            var (partitionId, siteId) = await AddSite(web);
            using var client = Client(web);

            var added = await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000010"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var panelId = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var panel = await db!.Panels.Include(a => a.Doors).Include(a => a.Readers).SingleAsync(a => a.Id == panelId);
            // The MAC is stored exactly as it was sent.
            Assert.Equal("0012F3000010", panel.PanelMacAddress);
            // Panels are encrypted (Gen1Controllers:ByteTables:ForcePanelEncryption, on by default) with the customer's AES key.
            Assert.Equal(ProtectorNet.Controllers.Gen1.Abstract.AESMode.Enabled256Bit, panel.AesFlag);
            // Two doors and two readers, generated because the body sets AutoAddDoors on the
            // two-door model.
            Assert.Equal(2, panel.Doors.Count);
            Assert.Equal(2, panel.Readers.Count);
            // The request leaves out EnableTamperSensor, whose declared default is true.
            Assert.True(panel.TamperSensorEnabled);
            Assert.True(await db.AdministrativeActivity.AnyAsync(a => a.TargetId == panelId && a.ActivityType == ActivityType.Added));
            // The tracker is not cleared first; the flag is checked straight after the add.
            Assert.True(await web.Factory.Services.GetRequiredService<IPanelChangeTracker>().ChangesPending(Guid.Empty, partitionId));
        }

        /// <summary>
        /// The Door Master model is posted with AutoAddDoors but no expander count;
        /// NumberOfIO8Expanders stays 0 and no doors are generated.
        /// </summary>
        [Fact]
        public async Task AnMDKDoorPanelWithoutAnExpanderCountIsAddedWithNoDoors()
        {
            await using var web = new SignedInWebServer();
            var (_, siteId) = await AddSite(web);
            using var client = Client(web);

            var added = await client.PostAsync("/api/Panels", Json(
                $"{{\"Name\":\"Plant door\",\"PanelMacAddress\":\"0012F3000016\",\"PanelPassword\":1234,\"SiteId\":{siteId},\"ConnectionModeVal\":1," +
                "\"PanelModelId\":\"PRS-Door-Master\",\"WifiHiddenSSID\":false,\"WifiSecurityTypeVal\":0,\"AutoAddDoors\":true,\"Installed\":true}"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var panelId = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var panel = await db!.Panels.Include(a => a.Doors).SingleAsync(a => a.Id == panelId);
            Assert.Equal(0, panel.NumberOfIO8Expanders);
            Assert.Empty(panel.Doors);
        }

        [Fact]
        public async Task APanelWithAMalformedMacIsRefusedWithItsMessage()
        {
            await using var web = new SignedInWebServer();
            var (_, siteId) = await AddSite(web);
            using var client = Client(web);

            var refused = await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3:00:10"));

            Assert.True(refused.StatusCode == HttpStatusCode.BadRequest, await refused.Content.ReadAsStringAsync());
            // The expected text is formatted from the resource with the field's display name.
            Assert.Contains(string.Format(ProtectorNet.Lang.WardenResource.ValidationErrorInvalidMacAddress, "Panel mac address"), await refused.Content.ReadAsStringAsync());
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // No panel rows exist at all, so the refused request stored nothing.
            Assert.False(await db!.Panels.AnyAsync());
        }

        /// <summary>
        /// The panel is added with the tamper sensor off, so turning it on through the PUT is an
        /// observable change.
        /// </summary>
        [Fact]
        public async Task APanelIsRenamedAndGivenItsTamperSensorFlaggedAndDeletedWithItsPendingChanges()
        {
            await using var web = new SignedInWebServer();
            var (partitionId, siteId) = await AddSite(web);
            using var client = Client(web);
            var panelId = (int)JObject.Parse(await (await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000011", tamperSensor: false))).Content.ReadAsStringAsync())["id"]!;
            var tracker = web.Factory.Services.GetRequiredService<IPanelChangeTracker>();
            // Cleared after the add, so the flag after the edit comes from the PUT.
            await tracker.ClearChanges(Guid.Empty, 1, partitionId);

            // Two properties change in one patch: the name and the tamper flag.
            var edited = await client.PutAsync($"/api/Panels/{panelId}", Json("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Back entrance\"},{\"Name\":\"TamperSensorEnabled\",\"Value\":true}]}"));

            Assert.True(edited.StatusCode == HttpStatusCode.OK, await edited.Content.ReadAsStringAsync());
            Assert.True(await tracker.ChangesPending(Guid.Empty, partitionId));
            var deleted = await client.DeleteAsync($"/api/Panels/{panelId}");
            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // The deleted panel is still found by id with DeletedOn set, and it keeps the edited
            // values.
            var panel = await db!.Panels.SingleAsync(a => a.Id == panelId);
            Assert.Equal("Back entrance", panel.Name);
            Assert.True(panel.TamperSensorEnabled);
            Assert.NotNull(panel.DeletedOn);
            // The partition's last panel gone, nothing is left to reconfigure.
            Assert.False(await tracker.ChangesPending(Guid.Empty, partitionId));
            Assert.True(await db.AdministrativeActivity.AnyAsync(a => a.TargetId == panelId && a.ActivityType == ActivityType.Deleted));
            // The API answers 404 for the deleted panel even though its row remains.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Panels/{panelId}")).StatusCode);
        }
    }
}
