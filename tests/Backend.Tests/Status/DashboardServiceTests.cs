/*
 * Checks the dashboard endpoints on a signed-in web server. One test posts a two-widget layout,
 * reads it back and checks the panel statistics against one seeded panel that is also registered
 * as a connection. It then deletes the layout and finds Added then Deleted in the activity log.
 * Another asks twice for the active dashboard to see the default made once and its deletion
 * refused, then fetches a built-in layout by name. The third stores notifications at chosen ages
 * and checks the hourly summary buckets. The Collection attribute puts the class in a shared xUnit
 * collection, and xUnit does not run classes in the same collection in parallel.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace Backend.Tests.Status
{
    /// <summary>
    /// /api/Dashboards: the administrators' layouts of widgets, the built-in layouts and the counts
    /// their widgets show.
    /// </summary>
    [Collection("Status metadata")]
    public class DashboardServiceTests
    {
        [Fact]
        public async Task ADashboardOfTwoWidgetsIsSavedAndItsStatisticsCountThePanels()
        {
            await using var web = new SignedInWebServer();
            await AddCustomer(web.Factory.Services, withPanel: true);
            // Registering a logged-in connection with the seeded panel's MAC is what lets the
            // OnlinePanels count reach 1.
            await web.Factory.Services.GetRequiredService<IPanelStateManager>().AddConnection(LoggedInPanel.Create("001122334455"));
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // Each widget's Config is a JSON string inside the JSON body. The C# \\\" becomes \"
            // in the body, which the server reads as a plain quote. The two widgets sit side by
            // side at X 0 and X 2, each 2 wide.
            var added = await client.PostAsync("/api/Dashboards", Json(
                "{\"Name\":\"Doors\",\"Widgets\":[" +
                "{\"Name\":\"Panels\",\"Type\":\"Statistic\",\"X\":0,\"Y\":0,\"Width\":2,\"Height\":1,\"Config\":\"{\\\"Type\\\":\\\"PanelCount\\\"}\"}," +
                "{\"Name\":\"Online\",\"Type\":\"Statistic\",\"X\":2,\"Y\":0,\"Width\":2,\"Height\":1,\"Config\":\"{\\\"Type\\\":\\\"OnlinePanels\\\"}\"}]}"));
            Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;

            var dashboard = JObject.Parse(await client.GetStringAsync($"/api/Dashboards/{id}"))["result"]!;
            Assert.Equal("Doors", (string)dashboard["name"]!);
            // The names are sorted before comparing, so the order in which the server returns
            // widgets does not matter.
            Assert.Equal(["Online", "Panels"], dashboard["widgets"]!.Select(e => (string)e["name"]!).Order());
            Assert.True((bool)dashboard["showPanelsOnlineWidget"]!);

            // One seeded panel with one connection gives 1 and 1; no doors were seeded, so
            // DoorCount is 0.
            Assert.Equal(1, await Statistic(client, "PanelCount"));
            Assert.Equal(1, await Statistic(client, "OnlinePanels"));
            Assert.Equal(0, await Statistic(client, "DoorCount"));

            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Dashboards/{id}")).StatusCode);
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // The entries are filtered to this layout by target type name and id, and ordered by
            // Id, so the expected sequence is the order in which they were written.
            Assert.Equal([ProtectorNet.CommonActors.ActivityType.Added, ProtectorNet.CommonActors.ActivityType.Deleted],
                await db.AdministrativeActivity.Where(e => e.TargetType == nameof(DashboardLayout) && e.TargetId == id).OrderBy(e => e.Id).Select(e => e.ActivityType).ToListAsync());
        }

        /// <summary>
        /// The first administrator to ask for the active dashboard gets the default layout, which
        /// becomes the system's and so cannot be deleted; the built-in layouts are handed out by name.
        /// </summary>
        [Fact]
        public async Task TheDefaultDashboardIsMadeOnFirstUseAndCannotBeDeleted()
        {
            await using var web = new SignedInWebServer();
            await AddCustomer(web.Factory.Services, withPanel: false);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var active = JObject.Parse(await client.GetStringAsync("/api/Dashboards/Active"))["result"]!;
            Assert.Equal("Home", (string)active["name"]!);
            var id = (int)active["id"]!;
            // A second request returning the same id shows that the default is made only on the
            // first request.
            Assert.Equal(id, (int)JObject.Parse(await client.GetStringAsync("/api/Dashboards/Active"))["result"]!["id"]!);

            var delete = await client.DeleteAsync($"/api/Dashboards/{id}");
            Assert.Equal(HttpStatusCode.BadRequest, delete.StatusCode);
            // After the refused delete, exactly one layout is still listed.
            Assert.Single((JArray)JObject.Parse(await client.GetStringAsync("/api/Dashboards"))["results"]!);

            // The route asks for "StandardDashboard", while the returned layout is named
            // "Default".
            var standard = JObject.Parse(await client.GetStringAsync("/api/Dashboards/Default/StandardDashboard"))["result"]!;
            Assert.Equal("Default", (string)standard["name"]!);
            Assert.NotEmpty((JArray)standard["widgets"]!);
        }

        /// <summary>
        /// Each dataset of /api/Reports/Summary counts its notifications per hour of the last day,
        /// the newest hour last. A dataset given no string is an empty one.
        /// </summary>
        [Fact]
        public async Task TheDailySummaryCountsEachDatasetsNotificationsPerHour()
        {
            await using var web = new SignedInWebServer();
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                // The customer and partition are saved first because the notification rows take
                // their ids.
                db.AddRange(customer, partition);
                await db.SaveChangesAsync();
                // Stored as the database sink stores them.
                var operations = web.Factory.Services.GetRequiredService<IDatabaseOperations>();
                // Each tuple is a notification type and its age in hours. The half-hour offsets
                // put each time in the middle of an hour counted back from now: 0.5 lands in the
                // newest slot (index 23) and 2.5 in the third newest (index 21). The 30-hour entry
                // is older than a day, so it is not counted. Granted therefore sums to 2 and
                // denied to 1.
                foreach (var (type, hoursAgo) in new[] { ("READER_ACCESS_GRANTED", 0.5), ("READER_ACCESS_GRANTED", 2.5), ("READER_ACCESS_DENIED", 0.5), ("READER_ACCESS_GRANTED", 30) })
                {
                    var utc = DateTime.UtcNow.AddHours(-hoursAgo);
                    // The raw connection of the seeding context is passed, so the rows are written
                    // on that context's database.
                    await operations.InsertStoredNotification(db.Database.GetDbConnection(), utc, utc, null, DateTime.UtcNow, type, "Card", partition.Id, customer.Id, false, Guid.NewGuid());
                }
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // Each dataset is a quoted string ("%22" is a URL-encoded quote), holding "N:"
            // followed by a notification type. The rows come back in dataset order.
            var response = await client.GetAsync("/api/Reports/Summary?timescale=Daily&timeZone=UTC" +
                "&dataset1=%22N:READER_ACCESS_GRANTED%22&dataset2=%22N:READER_ACCESS_DENIED%22");
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body);

            var rows = JObject.Parse(body)["results"]!.Select(r => r.Select(v => (int)v).ToArray()).ToArray();
            Assert.Equal(2, rows.Length);
            Assert.Equal(24, rows[0].Length);
            Assert.Equal(1, rows[0][23]);
            Assert.Equal(1, rows[0][21]);
            Assert.Equal(2, rows[0].Sum());
            Assert.Equal(1, rows[1][23]);
            Assert.Equal(1, rows[1].Sum());

            // Parsing null yields a dataset whose partition, device and notification lists are all
            // empty.
            var none = ProtectorNet.WebAPI.Controllers.DashboardService.SummaryDataset.Parse(null);
            Assert.Empty(none.Partitions);
            Assert.Empty(none.Devices);
            Assert.Empty(none.Notifications);
        }

        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// Returns the single integer under "result" for the named statistic.
        /// </summary>
        private static async Task<int> Statistic(HttpClient client, string type) =>
            (int)JObject.Parse(await client.GetStringAsync($"/api/Dashboards/Statistics/{type}"))["result"]!;

        /// <summary>
        /// The customer with its signed-in administrator (id 1), and a panel (001122334455) when asked.
        /// </summary>
        private static async Task AddCustomer(IServiceProvider services, bool withPanel)
        {
            // The administrator and the panel reach the customer through navigation properties, so
            // one save inserts the customer, partition and site with them.
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
            db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
            if (withPanel)
            {
                var partition = new Partition("Partition") { Customer = customer };
                var site = new Site("Site", null, "UTC") { Customer = customer, Partition = partition };
                db.Add(new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = site });
            }
            await db.SaveChangesAsync();
        }
    }
}
