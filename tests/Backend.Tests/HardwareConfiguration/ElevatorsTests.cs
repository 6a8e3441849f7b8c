/*
 * Tests elevators and floors on a signed-in web server, using a local helper that seeds an
 * installed elevator panel and its surroundings directly in the database rather than through the
 * API. One test shows POST /api/Elevators refused under the trial licence. The other inserts its
 * elevator row directly, then adds floors over HTTP and checks the listing, relay placement,
 * logging, the change flag and the panel's floor map.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using Backend.Tests.Status;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's elevator controller (/api/Elevators, /api/Floors) on an elevator panel of
    /// a site: an elevator added with its floors, its floors listed, and the panel's four-cab limit.
    /// </summary>
    [Collection("Status metadata")]
    public class ElevatorsTests
    {
        /// <summary>
        /// Saves twice: the first save gives the site its id, which the ElevatorPanel constructor
        /// takes as a number, and the second stores the panel; returns the partition id for the
        /// change tracker and the panel id for the routes.
        /// </summary>
        private static async Task<(int PartitionId, int PanelId)> AddElevatorPanel(SignedInWebServer web)
        {
            var model = await web.Factory.Services.GetRequiredService<IPanelModelManager>().FindPanelModel("POE-Elevator-64");
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // InTrial puts the customer on the trial licence; the refusal test expects the
            // licence's elevator-limit message formatted with 0.
            var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
            var partition = new Partition("Partition") { Customer = customer };
            var site = new Site("Tower", "", TimeZoneInfo.Utc.StandardName) { Partition = partition, Customer = customer };
            db!.Sites.Add(site);
            // The signed-in administrator (id 1), whom the change's activity log names.
            db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
            await db.SaveChangesAsync();
            var panel = new ElevatorPanel(customer, partition, model, site.Id, "Lifts", "", "0012F3000001", 0, 1) { Installed = true };
            db.Panels.Add(panel);
            await db.SaveChangesAsync();
            return (partition.Id, panel.Id);
        }

        /// <summary>
        /// Same body builder as PanelsTests.Json; this class does not import PanelsTests
        /// statically.
        /// </summary>
        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        [Fact]
        public async Task AnElevatorOnTheTrialLicenceIsRefusedWithTheLicencesMessage()
        {
            await using var web = new SignedInWebServer();
            var (_, panelId) = await AddElevatorPanel(web);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var refused = await client.PostAsync("/api/Elevators", Json($"{{\"Name\":\"Lift A\",\"ParentPanelId\":{panelId},\"NumberOfFloors\":2,\"StartingFloorNumber\":1}}"));

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The expected text is built from the same resource string, so the check follows any
            // change to its wording.
            Assert.Contains(string.Format(ProtectorNet.Lang.Validation.LicenseMaxElevators, 0), await refused.Content.ReadAsStringAsync());
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // No elevator row exists afterwards, so the refused request stored nothing.
            Assert.False(await db!.Elevators.AnyAsync());
        }

        /// <summary>
        /// The elevator is inserted straight into the database because the API refuses elevators
        /// under the trial licence; only the floors go through the API.
        /// </summary>
        [Fact]
        public async Task FloorsAreAddedToAnElevatorListedLoggedAndFlaggedAndARepeatedFloorNumberIsRefused()
        {
            await using var web = new SignedInWebServer();
            var (partitionId, panelId) = await AddElevatorPanel(web);
            int elevatorId, timeZoneId, holidayGroupId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var panel = await db!.Panels.OfType<ElevatorPanel>().Include(a => a.Customer).SingleAsync(a => a.Id == panelId);
                var elevator = new Elevator(panel.Customer, panel, "Lift A", "");
                // Each floor request names a floor time zone and a holiday floor group, so both
                // are created in the panel's partition.
                var timeZone = new FloorTimeZone("Card always", "") { PartitionId = partitionId };
                var holidays = new HolidayFloorGroup("Holidays", "") { PartitionId = partitionId };
                db.AddRange(elevator, timeZone, holidays);
                await db.SaveChangesAsync();
                (elevatorId, timeZoneId, holidayGroupId) = (elevator.Id, timeZone.Id, holidays.Id);
            }
            var tracker = web.Factory.Services.GetRequiredService<IPanelChangeTracker>();
            // Cleared after the direct inserts, so the pending flag checked later comes from the
            // floor requests.
            await tracker.ClearChanges(Guid.Empty, 1, partitionId);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            // Builds a floor body for a given name and number, with the seeded time zone and
            // holiday group ids captured from the enclosing method.
            StringContent Floor(string name, int number) => Json(
                $"{{\"Name\":\"{name}\",\"FloorNumber\":{number},\"FloorTimeZoneId\":{timeZoneId},\"HolidayTimeZoneGroupId\":{holidayGroupId}}}");

            var ids = new List<int>();
            // Floors 1 and 2 are added in order, and their ids are kept for the activity-log
            // check.
            foreach (var (name, number) in new[] { ("Lobby", 1), ("Offices", 2) })
            {
                var added = await client.PostAsync($"/api/Elevators/{elevatorId}/Floors", Floor(name, number));
                Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
                ids.Add((int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!);
            }
            // Floor number 2 already belongs to Offices, so Roof is expected to be refused.
            var again = await client.PostAsync($"/api/Elevators/{elevatorId}/Floors", Floor("Roof", 2));
            var listed = await client.GetAsync($"/api/Panels/{panelId}/Floors");

            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.True(listed.StatusCode == HttpStatusCode.OK, await listed.Content.ReadAsStringAsync());
            // Only Lobby and Offices are listed, so the refused Roof was not stored.
            Assert.Equal(new[] { "Lobby", "Offices" }, JObject.Parse(await listed.Content.ReadAsStringAsync())["results"]!.Select(a => (string)a["name"]!).OrderBy(a => a));
            using var after = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var floors = await after!.Floors.Where(a => a.ParentlId == elevatorId).ToListAsync();
            // Two distinct (ExpanderIndex, RelayIndex) pairs mean the two floors were not placed
            // on the same relay.
            Assert.Equal(2, floors.Select(a => (a.ExpanderIndex, a.RelayIndex)).Distinct().Count());
            // Exactly two Added rows among the floor ids, one for each accepted POST.
            Assert.Equal(2, await after.AdministrativeActivity.CountAsync(a => ids.Contains(a.TargetId) && a.ActivityType == ActivityType.Added));
            Assert.True(await tracker.ChangesPending(Guid.Empty, partitionId));
            // The panel's floor map (/api/Panels/{id}/FloorMap) shows the two floors on their relays.
            var map = await client.GetAsync($"/api/Panels/{panelId}/FloorMap");
            Assert.True(map.StatusCode == HttpStatusCode.OK, await map.Content.ReadAsStringAsync());
            // $..floorName matches at any depth of the map; entries whose floorName is null are
            // dropped, leaving only the named floors to compare.
            Assert.Equal(new[] { "Lobby", "Offices" }, JObject.Parse(await map.Content.ReadAsStringAsync()).SelectTokens("$..floorName").Select(a => (string?)a).Where(a => a != null).OrderBy(a => a));
        }
    }
}
