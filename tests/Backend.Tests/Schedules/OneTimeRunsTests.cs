/*
 * Drives door one-time runs through the API, from creation up to a group lookup by a second,
 * narrower administrator. A full door graph is seeded (site, panel, and a door with its time zone,
 * holiday group and two areas) so the run has a real door to unlock. Every run falls on the first
 * Tuesday after today's UTC date, which keeps it in the future. After the accepted run, the test
 * checks the panel change flag, the run listing and three refusals. It then adds a two-date run
 * and fetches its group with a cookie for administrator 2.
 */
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's one-time runs (/api/OneTimeRunTimeZones/Doors, /api/DoorOneTimeRuns): a door
    /// unlocked next Tuesday 08:00-17:00; a run that overlaps it, or that stops before it starts, is refused.
    /// </summary>
    public class OneTimeRunsTests
    {
        [Fact]
        public async Task ADoorRunNextTuesdayIsListedAndAnOverlapOrABackwardsRunRefused()
        {
            await using var web = new SignedInWebServer();
            var partitionId = await Schedule.AddPartition(web);
            int doorId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Include loads the customer so the site, panel and door are attached to the same
                // customer as the partition that Schedule.AddPartition made.
                var partition = await db.Partitions.Include(a => a.Customer).SingleAsync();
                var site = new Site("HQ", null, "UTC") { Customer = partition.Customer, Partition = partition };
                var panel = new DoorPanel { Name = "Lobby panel", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Installed = true, Customer = partition.Customer, Partition = partition, Site = site };
                var door = new Door { Name = "Lobby door", ParentPanel = panel, Customer = partition.Customer,
                    DoorTimeZone = new DoorTimeZone("Always") { Partition = partition }, HolidayTimeZoneGroup = new HolidayDoorGroup("Holidays") { Partition = partition },
                    InsideArea = new Area("Inside", 1) { Site = site, Partition = partition }, OutsideArea = new Area("Outside", 2) { Site = site, Partition = partition } };
                // Adding the door also adds its new time zone, holiday group and two areas, which
                // are reachable from it, so a single save stores the whole graph.
                db.AddRange(site, panel, door);
                await db.SaveChangesAsync();
                doorId = door.Id;
            }
            using var client = Schedule.Client(web);
            // Starting from tomorrow means a run is never placed on today: if today is Tuesday,
            // AddDays(1) gives Wednesday and the loop advances six more days.
            var tuesday = DateTime.UtcNow.Date.AddDays(1);
            while (tuesday.DayOfWeek != DayOfWeek.Tuesday) tuesday = tuesday.AddDays(1);
            // Each call posts one door in Unlock mode on one date; hours are added to that
            // Tuesday's midnight and written in the sortable :s format, so 8 and 17 become
            // T08:00:00 and T17:00:00.
            Task<HttpResponseMessage> Run(string name, int startHour, int stopHour) => client.PostAsync("/api/OneTimeRunTimeZones/Doors", Schedule.Json(
                $"{{\"Name\":\"{name}\",\"Doors\":[{{\"Id\":{doorId},\"Mode\":{(int)DoorTimeZoneMode.Unlock}}}]," +
                $"\"Dates\":[{{\"StartTime\":\"{tuesday.AddHours(startHour):s}\",\"StopTime\":\"{tuesday.AddHours(stopHour):s}\"}}]}}"));

            // The run flags the partition of the door's panel for the panels' reconfiguration.
            var tracker = web.Factory.Services.GetRequiredService<IPanelChangeTracker>();
            // Clearing first means the pending check after the add shows the flag was set by this
            // run and not by the seeding.
            await tracker.ClearChanges(Guid.Empty, 1, partitionId);

            var added = await Run("Open day", 8, 17);

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            Assert.True(await tracker.ChangesPending(Guid.Empty, partitionId));
            var listed = Assert.Single(JObject.Parse(await client.GetStringAsync("/api/DoorOneTimeRuns"))["results"]!);
            Assert.Equal(("Open day", "Lobby door", (int)DoorTimeZoneMode.Unlock), ((string)listed["name"]!, (string)listed["doorName"]!, (int)listed["timeSpanStateVal"]!));
            // startTime reads back as the hour that was sent, 08:00 of that Tuesday.
            Assert.Equal(tuesday.AddHours(8), (DateTime)listed["startTime"]!);
            // 16-20 overlaps the saved 08-17 run on the same door by one hour.
            var overlap = await Run("Late", 16, 20);
            Assert.Equal(HttpStatusCode.BadRequest, overlap.StatusCode);
            Assert.Contains("New time span overlaps existing time span.", await overlap.Content.ReadAsStringAsync());
            // 18-20 lies clear of the saved run, so this refusal comes from the order of the times
            // alone.
            var backwards = await Run("Backwards", 20, 18);
            Assert.Equal(HttpStatusCode.BadRequest, backwards.StatusCode);
            Assert.Contains("Stop time must be greater then Start time.", await backwards.Content.ReadAsStringAsync());
            // Two dates of one request that overlap each other are refused as well.
            var twice = await client.PostAsync("/api/OneTimeRunTimeZones/Doors", Schedule.Json(
                $"{{\"Name\":\"Twice\",\"Doors\":[{{\"Id\":{doorId},\"Mode\":{(int)DoorTimeZoneMode.Unlock}}}],\"Dates\":[" +
                $"{{\"StartTime\":\"{tuesday.AddDays(7).AddHours(8):s}\",\"StopTime\":\"{tuesday.AddDays(7).AddHours(12):s}\"}}," +
                $"{{\"StartTime\":\"{tuesday.AddDays(7).AddHours(10):s}\",\"StopTime\":\"{tuesday.AddDays(7).AddHours(14):s}\"}}]}}"));
            // The week-later dates, 08-12 and 10-14, clash only with each other, never with the
            // saved run.
            Assert.Equal(HttpStatusCode.BadRequest, twice.StatusCode);
            // Still one row, the first run, so none of the three refused requests stored anything,
            // not even the first date of the pair.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                Assert.Equal("Open day", (await db.DoorOneTimeRunTimeZones.SingleAsync()).Name);
            // A run on two dates is a group; an administrator who may view the partition's door runs, and not its floor runs,
            // opens it.
            var mornings = await client.PostAsync("/api/OneTimeRunTimeZones/Doors", Schedule.Json(
                $"{{\"Name\":\"Mornings\",\"Doors\":[{{\"Id\":{doorId},\"Mode\":{(int)DoorTimeZoneMode.Unlock}}}],\"Dates\":[" +
                $"{{\"StartTime\":\"{tuesday.AddDays(7).AddHours(8):s}\",\"StopTime\":\"{tuesday.AddDays(7).AddHours(10):s}\"}}," +
                $"{{\"StartTime\":\"{tuesday.AddDays(14).AddHours(8):s}\",\"StopTime\":\"{tuesday.AddDays(14).AddHours(10):s}\"}}]}}"));
            // The week-later 08-10 is accepted because the refused 08-12 from before was never
            // stored.
            Assert.True(mornings.StatusCode == HttpStatusCode.OK, await mornings.Content.ReadAsStringAsync());
            Guid groupId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                groupId = (await db.DoorOneTimeRunTimeZones.FirstAsync(a => a.Name == "Mornings")).GroupId!.Value;
            // Privileges for administrator 2 go straight into the privilege cache, granting only
            // the door one-time run view on this partition.
            web.Factory.Services.GetRequiredService<IPrivilegeCache>().AddOrUpdatePrivileges(Guid.Empty, 2, false, [],
                [Privilege.PartitionAllow(Permissions.View_Door_OneTimeRuns, (Administrator)null!, partitionId)]);
            using var viewer = web.Factory.CreateClient();
            // CookieOf signs a separate identity whose AdministratorId of 2 matches the cached
            // privileges and whose TenantId is the same Guid.Empty the database is located with.
            viewer.DefaultRequestHeaders.Add("Cookie", web.CookieOf(new ClaimsIdentity(
            [
                new Claim(ClaimTypes.Name, "viewer"), new Claim(ClaimTypes.Role, "regular"), new Claim("TenantId", Guid.Empty.ToString()),
                new Claim("AdministratorId", "2"), new Claim("CustomerId", "1"), new Claim("Language", "en-US"),
            ], CookieAuthenticationDefaults.AuthenticationScheme)));
            var group = await viewer.GetAsync($"/api/OneTimeRunTimeZones/Doors/group/{groupId}");
            Assert.True(group.StatusCode == HttpStatusCode.OK, await group.Content.ReadAsStringAsync());
            // The group answers exactly one door, the one the run was posted for.
            Assert.Equal(doorId, (int)Assert.Single(JObject.Parse(await group.Content.ReadAsStringAsync())["result"]!["doors"]!)["id"]!);
        }
    }
}
