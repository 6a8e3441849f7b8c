using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.AccessPrivileges
{
    /// <summary>
    /// Anti-passback areas (/api/Areas, /api/Sites/{siteId}/Areas) and the users' positions in them,
    /// which the APB manager writes. The main vendor build leaves anti-passback off; the other tests
    /// run the embedded vendor build, which has it.
    /// </summary>
    public class AreasTests
    {
        private sealed record Seeded(int SiteId, int UserId);

        /// <summary>
        /// The web server as the embedded vendor build runs it, whose features include anti-passback.
        /// </summary>
        private static WebApplicationFactory<App.WebServer.Program> WithAntiPassback(SignedInWebServer web) =>
            web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));

        private static HttpClient SignedIn(WebApplicationFactory<App.WebServer.Program> factory)
        {
            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            return client;
        }

        private static async Task<Seeded> Seed(WebApplicationFactory<App.WebServer.Program> factory, int? apbTimeOut = null)
        {
            using var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
            var partition = new Partition { Name = "Main", Customer = customer };
            var site = new Site("HQ", "", "UTC") { Customer = customer, Partition = partition, EnableAPBTimeOut = apbTimeOut != null, APBTimeOut = apbTimeOut };
            var level = new SecurityLevel { Name = "Normal", Customer = customer };
            var admin = new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer };
            db.AddRange(customer, partition, site, level, admin, new DoorTimeZone("Card always", "") { Partition = partition },
                new HolidayDoorGroup("No holidays", "") { Partition = partition });
            await db.SaveChangesAsync();
            var user = new User { FirstName = "Ann", LastName = "Lee", Customer = customer, SecurityLevel = level };
            db.Add(new UserPartitions { User = user, Partition = partition });
            await db.SaveChangesAsync();
            return new Seeded(site.Id, user.Id);
        }

        private static async Task<int> AddArea(HttpClient client, int siteId, string name)
        {
            var added = await client.PostAsync($"/api/Sites/{siteId}/Areas", new StringContent($"{{\"Name\":\"{name}\"}}", Encoding.UTF8, "application/json"));
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            return (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
        }

        /// <summary>
        /// The user's positions once the APB manager has written what the test waits for.
        /// </summary>
        private static async Task<JArray> Positions(HttpClient client, int userId, int expected) =>
            await Positions(client, userId, rows => rows.Count == expected);

        private static async Task<JArray> Positions(HttpClient client, int userId, Func<JArray, bool> written)
        {
            for (var i = 0; ; i++)
            {
                var listed = await client.GetAsync($"/api/Users/{userId}/Areas");
                Assert.True(listed.StatusCode == HttpStatusCode.OK, await listed.Content.ReadAsStringAsync());
                var rows = (JArray)JObject.Parse(await listed.Content.ReadAsStringAsync())["results"]!;
                if (written(rows) || i == 600)
                    return rows;
                await Task.Delay(100);
            }
        }

        [Fact]
        public async Task TheMainVendorBuildLeavesAreasOff()
        {
            await using var web = new SignedInWebServer();
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Areas")).StatusCode);
        }

        private static async Task<JArray> Areas(HttpClient client, int siteId) =>
            (JArray)JObject.Parse(await client.GetStringAsync($"/api/Sites/{siteId}/Areas"))["results"]!;

        [Fact]
        public async Task AnAreaIsRenamedAndDeleted()
        {
            await using var web = new SignedInWebServer();
            var factory = WithAntiPassback(web);
            var seeded = await Seed(factory);
            using var client = SignedIn(factory);
            var lab = await AddArea(client, seeded.SiteId, "Lab");

            var renamed = await client.PutAsync($"/api/Sites/{seeded.SiteId}/Areas/{lab}",
                new StringContent("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Workshop\"}]}", Encoding.UTF8, "application/json"));

            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            Assert.Equal("Workshop", (string)Assert.Single(await Areas(client, seeded.SiteId))["name"]!);
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Sites/{seeded.SiteId}/Areas/{lab}")).StatusCode);
            Assert.Empty(await Areas(client, seeded.SiteId));
        }

        [Fact]
        public async Task ASecondAreaOfOneNameAndTheSiteDefaultAreaDeletedAreRefused()
        {
            await using var web = new SignedInWebServer();
            var factory = WithAntiPassback(web);
            var seeded = await Seed(factory);
            using var client = SignedIn(factory);
            await AddArea(client, seeded.SiteId, "Lab");
            int outside;
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var site = await db.Sites.FindAsync(seeded.SiteId);
                var area = new Area("Outside", 0) { SiteId = site!.Id, PartitionId = site.PartitionId };
                db.Areas.Add(area);
                await db.SaveChangesAsync();
                outside = area.Id;
            }

            var again = await client.PostAsync($"/api/Sites/{seeded.SiteId}/Areas", new StringContent("{\"Name\":\"lab\"}", Encoding.UTF8, "application/json"));
            var deleted = await client.DeleteAsync($"/api/Sites/{seeded.SiteId}/Areas/{outside}");

            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Contains("The chosen name is already in use.", await again.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.BadRequest, deleted.StatusCode);
            Assert.Contains("Default area cannot be deleted.", await deleted.Content.ReadAsStringAsync());
            Assert.Equal(new[] { "Lab", "Outside" }, (await Areas(client, seeded.SiteId)).Select(a => (string)a["name"]!).OrderBy(n => n));
        }

        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        [Fact]
        public async Task AnAreaThatADoorLeadsIntoOrOutOfCannotBeDeleted()
        {
            await using var web = new SignedInWebServer();
            var factory = WithAntiPassback(web);
            var seeded = await Seed(factory);
            using var client = SignedIn(factory);
            int partitionId;
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                partitionId = (await db.Sites.FindAsync(seeded.SiteId))!.PartitionId;
            var site = await client.PostAsync("/api/Sites", Json($"{{\"Name\":\"Lab building\",\"TimeZone\":\"UTC\",\"PartitionId\":{partitionId}}}"));
            var siteId = (int)JObject.Parse(await site.Content.ReadAsStringAsync())["id"]!;
            var panel = await client.PostAsync("/api/Panels", Backend.Tests.HardwareConfiguration.PanelsTests.TwoDoorPanel(siteId, "0012F3000121"));
            Assert.True(panel.StatusCode == HttpStatusCode.OK, await panel.Content.ReadAsStringAsync());
            var panelId = (int)JObject.Parse(await panel.Content.ReadAsStringAsync())["id"]!;
            var lab = await AddArea(client, siteId, "Lab");
            int[] doors;
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                doors = db.Doors.Where(a => a.ParentPanelId == panelId).OrderBy(a => a.IndexOnPanel).Select(a => a.Id).ToArray();

            // The first door's reader enters the lab, the second one's leaves it.
            foreach (var (door, side) in new[] { (doors[0], "InsideAreaId"), (doors[1], "OutsideAreaId") })
            {
                var changed = await client.PutAsync($"/api/Doors/{door}", Json($"{{\"Properties\":[{{\"Name\":\"EnableAPB\",\"Value\":true}},{{\"Name\":\"{side}\",\"Value\":{lab}}}]}}"));
                Assert.True(changed.StatusCode == HttpStatusCode.OK, await changed.Content.ReadAsStringAsync());
            }

            var entering = JObject.Parse(await client.GetStringAsync($"/api/Doors/{doors[0]}"))["result"]!;
            Assert.Equal(lab, (int)entering["insideReader"]!["areaId"]!);
            var deleted = await client.DeleteAsync($"/api/Sites/{siteId}/Areas/{lab}");
            Assert.Equal(HttpStatusCode.BadRequest, deleted.StatusCode);
            Assert.Contains("Area is in use.", await deleted.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserPutInAnAreaIsListedThereUntilReset()
        {
            await using var web = new SignedInWebServer();
            var factory = WithAntiPassback(web);
            var seeded = await Seed(factory);
            using var client = SignedIn(factory);
            var lab = await AddArea(client, seeded.SiteId, "Lab");

            var entered = await client.PostAsync($"/api/Users/{seeded.UserId}/SetUserAPB/{lab}", null);

            Assert.True(entered.StatusCode == HttpStatusCode.OK, await entered.Content.ReadAsStringAsync());
            var position = Assert.Single(await Positions(client, seeded.UserId, 1));
            Assert.Equal(("Lab", "HQ"), ((string)position["areaName"]!, (string)position["siteName"]!));
            var reset = await client.PostAsync($"/api/Users/{seeded.UserId}/ResetAPB", null);
            Assert.Equal(1, (int)JObject.Parse(await reset.Content.ReadAsStringAsync())["changes"]!);
            Assert.Empty(await Positions(client, seeded.UserId, 0));
        }

        /// <summary>
        /// The linking engine's anti-passback action (095 SetUsersAPBAction) on a web trigger puts the user in the area
        /// through the APB manager's own entry call.
        /// </summary>
        [Fact]
        public async Task APlansSetUsersAPBActionPutsTheUserInTheArea()
        {
            await using var web = new SignedInWebServer();
            var factory = WithAntiPassback(web);
            var seeded = await Seed(factory);
            using var client = SignedIn(factory);
            var lab = await AddArea(client, seeded.SiteId, "Lab");
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var site = (await db.Sites.FindAsync(seeded.SiteId))!;
                var plan = new ActionPlan { Name = "In", CustomerId = site.CustomerId, PartitionId = site.PartitionId, PlanType = ActionPlanType.Trigger,
                    Contents = $$"""{ "Action": { "_Type": "SetUsersAPB", "Parameters": { "UserId": {{seeded.UserId}}, "AreaId": {{lab}} } } }""" };
                db.ActionPlans.Add(plan);
                await db.SaveChangesAsync();
                db.ActionPlanTriggers.Add(new ActionPlanTrigger
                {
                    Name = "In", TriggerType = ACETriggerType.Web, WebRoute = "hooks/in", WebMethod = HttpRequestType.POST, WebAuthType = WebAuthType.None,
                    ActionPlanId = plan.Id, CustomerId = plan.CustomerId, PartitionId = plan.PartitionId, Logging = ACELogLevel.Info,
                });
                await db.SaveChangesAsync();
            }

            var call = await factory.CreateClient().PostAsync("/hooks/in", new StringContent(""));

            Assert.True(call.IsSuccessStatusCode, await call.Content.ReadAsStringAsync());
            Assert.Equal("Lab", (string)Assert.Single(await Positions(client, seeded.UserId, 1))["areaName"]!);
        }

        [Fact]
        public async Task AUserHoldsOnePositionPerSiteAndASiteResetClearsIt()
        {
            await using var web = new SignedInWebServer();
            var factory = WithAntiPassback(web);
            var seeded = await Seed(factory);
            using var client = SignedIn(factory);
            var lab = await AddArea(client, seeded.SiteId, "Lab");
            var hall = await AddArea(client, seeded.SiteId, "Hall");

            await client.PostAsync($"/api/Users/{seeded.UserId}/SetUserAPB/{lab}", null);
            await Positions(client, seeded.UserId, 1);
            await client.PostAsync($"/api/Users/{seeded.UserId}/SetUserAPB/{hall}", null);

            var position = Assert.Single(await Positions(client, seeded.UserId, rows => rows.Count == 1 && (string?)rows[0]["areaName"] == "Hall"));
            Assert.Equal("Hall", (string)position["areaName"]!);
            var reset = await client.PostAsync($"/api/Sites/{seeded.SiteId}/ResetAPB", null);
            Assert.Equal(1, (int)JObject.Parse(await reset.Content.ReadAsStringAsync())["changes"]!);
        }

        [Fact]
        public async Task WithTheSiteTimeOutAPositionExpiresThatManySecondsAfterTheEntry()
        {
            await using var web = new SignedInWebServer();
            var factory = WithAntiPassback(web);
            var seeded = await Seed(factory, apbTimeOut: 60);
            using var client = SignedIn(factory);
            var lab = await AddArea(client, seeded.SiteId, "Lab");

            await client.PostAsync($"/api/Users/{seeded.UserId}/SetUserAPB/{lab}", null);

            var position = Assert.Single(await Positions(client, seeded.UserId, 1));
            Assert.Equal(TimeSpan.FromSeconds(60), (DateTime)position["expiresOn"]! - (DateTime)position["updatedOn"]!);
        }
    }
}
