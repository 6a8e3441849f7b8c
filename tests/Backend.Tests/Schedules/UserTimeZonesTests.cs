/*
 * Runs the user time zone endpoint on a signed-in test web server, after seeding a customer, a
 * partition, an administrator and one user time zone marked deleted. It first posts a week whose
 * Saturday stops short and expects a refusal. Then it posts a week that covers every minute, and
 * expects the reply to name the seeded row, which comes back undeleted, renamed and holding the
 * spans. A last request renames the zone by letter case only and must succeed.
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
    /// The web server's user time zones (/api/UserTimeZones): a partition holds a fixed pool of them
    /// (the panels' numbered zones); adding takes a free one and gives it the week's spans.
    /// </summary>
    public class UserTimeZonesTests
    {
        /// <summary>
        /// Builds one span as JSON. Start and stop are minutes of the day, so 0 to 1439 covers
        /// 00:00 to 23:59. The day is sent as a number (0 Sunday through 6 Saturday), and the mode
        /// as its enum integer.
        /// </summary>
        private static string Span(int day, int start, int stop, UserTimeZoneMode mode) =>
            $"{{\"DayOfWeek\":{day},\"StartTime\":{start},\"StopTime\":{stop},\"Mode\":{(int)mode}}}";

        [Fact]
        public async Task AWeekdayUserTimeZoneIsTakenFromThePool()
        {
            await using var web = new SignedInWebServer();
            int partitionId, poolId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                // The signed-in administrator (id 1), whom the activity log names.
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                // The row the add should take. Its set DeletedOn is what the later assertion
                // expects to see cleared, so a newly inserted row would fail that assertion.
                var free = new UserTimeZone("User time zone 2") { Partition = partition, DeletedOn = DateTime.UtcNow, CustomerIdentifier = 2 };
                db.Add(free);
                // Saving assigns the ids that are captured next; the requests need the partition
                // id, and the assertions need the pooled row's id.
                await db.SaveChangesAsync();
                (partitionId, poolId) = (partition.Id, free.Id);
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            // Sunday and Saturday get one NotAllowed span from 0 to 1439. Each weekday gets 0–479
            // NotAllowed, 480–1019 Allowed (08:00 to 16:59) and 1020–1439 NotAllowed, so every
            // minute has exactly one mode.
            var spans = Enumerable.Range(0, 7).SelectMany(day => day is 0 or 6
                ? new[] { Span(day, 0, 1439, UserTimeZoneMode.NotAllowed) }
                : new[] { Span(day, 0, 479, UserTimeZoneMode.NotAllowed), Span(day, 480, 1019, UserTimeZoneMode.Allowed), Span(day, 1020, 1439, UserTimeZoneMode.NotAllowed) });

            // A day that stops at 23:20 leaves its last minutes without a mode and is refused.
            var shortSaturday = spans.Take(spans.Count() - 1).Append(Span(6, 0, 1400, UserTimeZoneMode.NotAllowed));
            // Sent before the valid week: if it were accepted, it would take the one free row and
            // the later id assertion would fail.
            var refused = await client.PostAsync("/api/UserTimeZones", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Staff hours\",\"TimeSpans\":[{string.Join(",", shortSaturday)}]}}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

            var added = await client.PostAsync("/api/UserTimeZones", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Staff hours\",\"TimeSpans\":[{string.Join(",", spans)}]}}", Encoding.UTF8, "application/json"));

            // The response body is the assertion message, so a failure shows the server's own
            // error text.
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // The first entry of "ids" must equal the seeded row's id, which shows the add reused
            // the pooled row instead of inserting one.
            Assert.Equal(poolId, (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!);
            using var check = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // A fresh context reads what was stored; Include brings the zone's spans back with it.
            var zone = await check.UserTimeZones.Include(a => a.TimeSpans).SingleAsync(a => a.Id == poolId);
            Assert.Equal(("Staff hours", (DateTime?)null), (zone.Name, zone.DeletedOn));
            // One Allowed span per weekday is expected, and ordering by DayOfWeek lines them up as
            // Monday to Friday for the comparison.
            var allowed = zone.TimeSpans.Where(a => a.TimeSpanState == UserTimeZoneMode.Allowed).OrderBy(a => a.DayOfWeek).ToList();
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }, allowed.Select(a => a.DayOfWeek));

            // Changing only the letter case of its own name is no clash with itself.
            var recased = await client.PutAsync($"/api/UserTimeZones/{poolId}", new StringContent(
                "{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Staff Hours\"}]}", Encoding.UTF8, "application/json"));
            Assert.True(recased.StatusCode == HttpStatusCode.OK, await recased.Content.ReadAsStringAsync());
        }
    }
}
