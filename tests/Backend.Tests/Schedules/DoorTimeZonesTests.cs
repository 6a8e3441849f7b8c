/*
 * Seeds a partition and the signed-in administrator, builds a full week of door time spans, and
 * posts three door time zones to /api/DoorTimeZones. A week with a gap and a week with an overlap
 * are refused. The full week is added, read back, saved under its own name and deleted. Before the
 * delete the database is read to check the stored card spans, and after it the row is found with
 * DeletedOn set.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's door time zones (/api/DoorTimeZones): card only Monday to Friday 08:00-17:00,
    /// lockdown the rest of the week.
    /// </summary>
    public class DoorTimeZonesTests
    {
        /// <summary>
        /// Turns one span into JSON: the day as its DayOfWeek number (0 is Sunday, 6 is Saturday),
        /// start and stop as minutes of the day with the stop included, and the mode as its
        /// integer.
        /// </summary>
        private static string Span(int day, int start, int stop, DoorTimeZoneMode mode) =>
            $"{{\"DayOfWeek\":{day},\"StartTime\":{start},\"StopTime\":{stop},\"Mode\":{(int)mode}}}";

        [Fact]
        public async Task AWeekdayCardTimeZoneIsAddedFoundAndDeleted()
        {
            await using var web = new SignedInWebServer();
            int partitionId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                db.Partitions.Add(partition);
                // The signed-in administrator (id 1), whom the activity log names.
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                await db.SaveChangesAsync();
                partitionId = partition.Id;
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            // Sunday and Saturday get one all-day lockdown span and every other day three spans,
            // so the week has 2 + 5 × 3 = 17 spans in day order.
            var spans = Enumerable.Range(0, 7).SelectMany(day => day is 0 or 6
                ? new[] { Span(day, 0, 1439, DoorTimeZoneMode.Lockdown) }
                : new[] { Span(day, 0, 479, DoorTimeZoneMode.Lockdown), Span(day, 480, 1019, DoorTimeZoneMode.Card), Span(day, 1020, 1439, DoorTimeZoneMode.Lockdown) });

            // A Sunday that stops at 23:20 (minute 1400) leaves its last minutes without a door mode.
            var gap = await client.PostAsync("/api/DoorTimeZones", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Gap\",\"TimeSpans\":[{string.Join(",", spans.Skip(1).Prepend(Span(0, 0, 1400, DoorTimeZoneMode.Lockdown)))}]}}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, gap.StatusCode);
            // A second Saturday span inside the day's full span overlaps it.
            var overlap = await client.PostAsync("/api/DoorTimeZones", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Overlap\",\"TimeSpans\":[{string.Join(",", spans.Append(Span(6, 600, 899, DoorTimeZoneMode.Card)))}]}}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, overlap.StatusCode);

            var added = await client.PostAsync("/api/DoorTimeZones", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Office hours\",\"TimeSpans\":[{string.Join(",", spans)}]}}", Encoding.UTF8, "application/json"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!;
            var found = await client.GetAsync($"/api/DoorTimeZones/{id}");
            Assert.True(found.StatusCode == HttpStatusCode.OK, await found.Content.ReadAsStringAsync());
            Assert.Contains("Office hours", await found.Content.ReadAsStringAsync());
            var kept = await client.PutAsync($"/api/DoorTimeZones/{id}", new StringContent(
                "{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Office hours\"}]}", Encoding.UTF8, "application/json"));
            Assert.True(kept.StatusCode == HttpStatusCode.OK, await kept.Content.ReadAsStringAsync());
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // TimeSpans must be included so they load with the time zone; only the card spans
                // are kept, sorted by day.
                var card = (await db.DoorTimeZones.Include(a => a.TimeSpans).SingleAsync(a => a.Id == id)).TimeSpans
                    .Where(a => a.TimeSpanState == DoorTimeZoneMode.Card).OrderBy(a => a.DayOfWeek).ToList();
                Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }, card.Select(a => a.DayOfWeek));
                // The stored minutes become times of day: 480 is 08:00, and 1019 is 16:59, the
                // stop's own minute.
                Assert.All(card, a => Assert.Equal((new TimeSpan(8, 0, 0), new TimeSpan(16, 59, 0)), (a.StartTime.TimeOfDay, a.StopTime.TimeOfDay)));
            }

            var deleted = await client.DeleteAsync($"/api/DoorTimeZones/{id}");

            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                Assert.NotNull((await db.DoorTimeZones.SingleAsync(a => a.Id == id)).DeletedOn);
        }
    }
}
