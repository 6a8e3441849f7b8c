using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.Stubs.ObsidianPortalStandIn;
using Backend.Tests.Status;

namespace Backend.Tests.Kaba
{
    /// <summary>
    /// dormakaba Evo locks through the cloud portal's Kaba routes (/api/kaba, 036 KabaServer and KabaLocalServer) against the
    /// portal stand-in: a lock of the tenant's site is listed as unlinked, becomes a door with its inside reader and gets its
    /// configuration at the portal; the same lock again and a relock time out of range are refused. A lock granted to a user
    /// through an access group reaches the portal's lock and is stored as the user's assignment on that door, which the portal's
    /// permission event then confirms.
    /// </summary>
    [Collection("Status metadata")]
    public class KabaDoorTests
    {
        [Fact]
        public async Task ALockOfTheSiteBecomesAnEvoDoorAndIsConfiguredAtThePortal()
        {
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            // Only the portal address is overridden here; the vendor stays the default build.
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
                s.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address })));
            var locator = factory.Services.GetRequiredService<ITenantDatabaseLocator>();
            int partitionId, siteId;
            using (var db = await locator.LocateDatabase(Guid.Empty))
            {
                // The partition, site, outside area, door time zone and holiday door group are all
                // seeded before the door is added.
                var customer = SignedInWebServer.InTrial(factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" });
                var partition = new Partition("Main") { Customer = customer };
                var site = new Site("HQ", null, "UTC") { Customer = customer, Partition = partition };
                db.AddRange(site, new Area("Outside", 0) { Site = site, Partition = partition },
                    new DoorTimeZone("Always") { Partition = partition }, new HolidayDoorGroup("Holidays") { Partition = partition });
                await db.SaveChangesAsync();
                (partitionId, siteId) = (partition.Id, site.Id);
            }
            // Fetched before the try so that the finally block can reach the store the link writes
            // to.
            var store = factory.Services.GetRequiredService<LinkCredentialStore>();
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
            try
            {
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key })).StatusCode);
                await portalClient.PostAsJsonAsync($"/standin/kaba/{Guid.Empty}/locks", new JsonObject { ["Id"] = "evo-1", ["Name"] = "Store room" });

                var unlinked = await client.GetFromJsonAsync<JsonArray>("/api/kaba/devices/unlinked");
                // Exactly one unlinked device is listed: the lock just registered.
                Assert.Equal("evo-1", Assert.Single(unlinked!)!["id"]!.ToString());
                var add = new { DeviceId = "evo-1", Name = "Store room", Description = "", PartitionId = partitionId, SiteId = siteId };
                var added = await client.PostAsJsonAsync("/api/kaba/addDoor", add);
                Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());

                var atPortal = Assert.Single((await portalClient.GetFromJsonAsync<JsonArray>($"/standin/kaba/{Guid.Empty}/locks"))!)!;
                // Adding the door links the lock at the portal and sends a configuration carrying
                // the door's name; both values are compared as strings.
                Assert.Equal(("true", "Store room"), (atPortal["Linked"]?.ToString(), atPortal["Configuration"]?["Name"]?.ToString()));
                Assert.Empty((await client.GetFromJsonAsync<JsonArray>("/api/kaba/devices/unlinked"))!);
                int doorId;
                using (var db = await locator.LocateDatabase(Guid.Empty))
                {
                    // Single asserts that there is one lockset row, loaded with its parent panel
                    // so that the panel model can be read.
                    var door = await db!.EvoSaffireLocksets.Include(d => d.ParentPanel).SingleAsync();
                    Assert.Equal(("evo-1", "Evo-Saffire"), (door.KabaEvoDeviceId, door.ParentPanel.PanelModel));
                    // The inside reader is what the second test grants access to.
                    Assert.NotNull(door.InsideReaderId);
                    doorId = door.Id;
                }

                var again = await client.PostAsJsonAsync("/api/kaba/addDoor", add);
                // The same device id again is refused; only the message is checked, not the status
                // code.
                Assert.Contains("Door with device id already exists", await again.Content.ReadAsStringAsync());
                // A relock time of 3 is refused; again only the body's message is checked.
                var tooShort = await client.PutAsJsonAsync($"/api/kaba/updateDoor/{doorId}", new { Name = "Store room", AutoRelockTime = 3, Volume = "LOW" });
                Assert.Contains("Autorelock evo locks exceeded", await tooShort.Content.ReadAsStringAsync());
            }
            finally
            {
                // Runs even after a failed assertion; the store is saved with null only when its
                // key file exists, so the link made here does not stay for later tests.
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }

        /// <summary>The main vendor build with the Online flag, which the hub connection needs (neither build here has it).</summary>
        private sealed class OnlineVendorFeatures : VendorSpecific.VendorFeatures
        {
            /// <summary>
            /// Adds Online to the base flags and keeps the rest.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.Online;
        }

        [Fact]
        public async Task ALockGrantedToAUserIsStoredAsItsAssignmentReachesThePortalAndIsConfirmedByItsEvent()
        {
            using var portal = new StandInPortal(0);
            await using var web = new SignedInWebServer();
            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            {
                s.AddSingleton(new ObsidianConfig { OverridePortalAddress = portal.Address });
                // Replaces IVendorFeatures alone, so the Online flag reaches code that asks the
                // vendor directly.
                s.AddSingleton<IVendorFeatures>(new OnlineVendorFeatures());
            }));
            var locator = factory.Services.GetRequiredService<ITenantDatabaseLocator>();
            Partition partition;
            User user;
            UserTimeZone hours;
            HolidayUserGroup holidays;
            int siteId;
            using (var db = await locator.LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" });
                partition = new Partition("Main") { Customer = customer };
                var site = new Site("HQ", null, "UTC") { Customer = customer, Partition = partition };
                hours = new UserTimeZone("Office hours") { Partition = partition };
                // Builds the weekly hours: weekend days are NotAllowed all day, and each weekday
                // allows only 480-1019, which the portal later shows as a schedule starting at
                // 08:00 (480 minutes is 8 hours).
                foreach (var day in Enum.GetValues<DayOfWeek>())
                    foreach (var (start, stop, mode) in day is DayOfWeek.Saturday or DayOfWeek.Sunday ? new[] { (0, 1439, UserTimeZoneMode.NotAllowed) }
                        : new[] { (0, 479, UserTimeZoneMode.NotAllowed), (480, 1019, UserTimeZoneMode.Allowed), (1020, 1439, UserTimeZoneMode.NotAllowed) })
                        hours.TimeSpans.Add(new UserTimeSpan(day, start, stop, mode));
                // Kept in a local because the access group refers to it by id.
                holidays = new HolidayUserGroup(1, "Holidays") { Partition = partition };
                user = new User { FirstName = "Dana", LastName = "Cole", Customer = customer, SecurityLevel = new SecurityLevel { Name = "Normal", Customer = customer } };
                db.AddRange(site, new Area("Outside", 0) { Site = site, Partition = partition }, new DoorTimeZone("Always") { Partition = partition },
                    new HolidayDoorGroup("Holidays") { Partition = partition }, hours, holidays, user, new UserPartitions { User = user, Partition = partition });
                // This save assigns customer.Id, which the card's constructor takes, so the card
                // is added only after it.
                await db.SaveChangesAsync();
                // The card is a lock credential whose id, credential-1, is the key under which the
                // portal later stores the permission.
                db.Add(new Card(customer.Id, 1, 26, 0, CredentialType.KabaCredential) { User = user, KabaCredentialId = "credential-1" });
                await db.SaveChangesAsync();
                siteId = site.Id;
            }
            var store = factory.Services.GetRequiredService<LinkCredentialStore>();
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            using var portalClient = new HttpClient { BaseAddress = new Uri(portal.Address) };
            try
            {
                var key = (await (await portalClient.PostAsync("/standin/linkkeys", null)).Content.ReadFromJsonAsync<JsonObject>())!["LinkKey"]!.ToString();
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/ServerLink", new { LinkKey = key })).StatusCode);
                var hub = factory.Services.GetRequiredService<ObsidianSignalRClientV2>();
                var until = DateTime.UtcNow.AddSeconds(60);
                // Waits up to 60 seconds for the hub client to report Authorized; on timeout the
                // test carries on and the later assertions decide.
                while (!hub.Authorized && DateTime.UtcNow < until)
                    await Task.Delay(100);
                await portalClient.PostAsJsonAsync($"/standin/kaba/{Guid.Empty}/locks", new JsonObject { ["Id"] = "evo-1", ["Name"] = "Store room" });
                var added = await client.PostAsJsonAsync("/api/kaba/addDoor", new { DeviceId = "evo-1", Name = "Store room", Description = "", PartitionId = partition.Id, SiteId = siteId });
                Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
                int doorId;
                using (var db = await locator.LocateDatabase(Guid.Empty))
                {
                    var door = await db!.EvoSaffireLocksets.SingleAsync();
                    // The group is saved first so that its id exists for the assignment and
                    // membership rows.
                    var group = new AccessPrivilegeGroup { Name = "Stores", PartitionId = partition.Id, HolidayTimeZoneGroupId = holidays.Id };
                    db.Add(group);
                    await db.SaveChangesAsync();
                    // Grants the door's inside reader under the office hours and adds the user to
                    // the group.
                    db.AddRange(new APGReaderAssignment { AccessPrivilegeGroupId = group.Id, ReaderId = door.InsideReaderId!.Value, UserTimeZoneId = hours.Id },
                        new AccessPrivilegeGroupUsers { AccessPrivilegeGroupId = group.Id, UserId = user.Id });
                    await db.SaveChangesAsync();
                    doorId = door.Id;
                }

                // Pushes pending permissions; an empty JSON array body is the expected answer.
                var update = await client.PostAsync("/api/kaba/evo/update", null);

                Assert.Equal("[]", await update.Content.ReadAsStringAsync());
                var atPortal = Assert.Single((await portalClient.GetFromJsonAsync<JsonArray>($"/standin/kaba/{Guid.Empty}/locks"))!)!;
                // The permission reaches the portal under the credential id, and its first
                // schedule starts at 08:00, from the 480-minute start.
                Assert.Equal("08:00", atPortal["Permissions"]?["credential-1"]?["Permission"]?["Schedule"]?[0]?["StartTime"]?.ToString());
                // Single asserts that there is exactly one credential status row for the user.
                async Task<JsonNode> Access() => Assert.Single((await client.GetFromJsonAsync<JsonArray>($"/api/Kaba/Evo/Users/{user.Id}/CredentialStatus"))!)!;
                until = DateTime.UtcNow.AddSeconds(60);
                // Polls for up to 60 seconds while the row is Pending, giving the portal's
                // permission event time to confirm it.
                while ((await Access())["state"]!.ToString() == "Pending" && DateTime.UtcNow < until)
                    await Task.Delay(100);
                var access = await Access();
                // The confirmed row names the door, is Synced and keeps the Assign request type,
                // and its startedOn stays null.
                Assert.Equal((doorId, "Synced", "Assign"), ((int)access["doorId"]!, access["state"]!.ToString(), access["requestType"]!.ToString()));
                Assert.Null(access["startedOn"]);
            }
            finally
            {
                if (File.Exists(store.KeyPath))
                    await store.Save(null);
            }
        }
    }
}
