/*
 * Checks output time zone validation through /api/OutputTimeZones, using its own partition, span
 * and body helpers. The first test posts a full week, with weekend days all off and weekdays
 * off-on-off. It confirms that the stored On spans are Monday to Friday 08:00-16:59 and that a
 * rename differing only in letter case is accepted. It then shows that a week of Monday alone is
 * refused, both as a new zone and as a span replacement. The second test posts a day whose middle
 * span stops before it starts, and checks the error message and that no zone was written.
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
    /// The web server's output time zones (/api/OutputTimeZones): a week of time spans that covers
    /// each day from minute 0 to 1439, on for Monday to Friday 08:00-17:00.
    /// </summary>
    public class OutputTimeZonesTests
    {
        /// <summary>
        /// Seeds the same customer, partition and administrator as Schedule.AddPartition and
        /// returns the partition id that the bodies name.
        /// </summary>
        private static async Task<int> AddPartition(SignedInWebServer web)
        {
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
            var partition = new Partition("Partition") { Customer = customer };
            db.Partitions.Add(partition);
            // The signed-in administrator (id 1), whom the change's activity log names.
            db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
            await db.SaveChangesAsync();
            return partition.Id;
        }

        /// <summary>
        /// Mode is passed as a raw integer; as the first test reads back, 1 is stored as
        /// OutputTimeZoneMode.On.
        /// </summary>
        private static string Span(int day, int start, int stop, int mode) =>
            $"{{\"DayOfWeek\":{day},\"StartTime\":{start},\"StopTime\":{stop},\"Mode\":{mode}}}";

        /// <summary>
        /// Joins the span objects with commas into the TimeSpans array of a single-partition body.
        /// </summary>
        private static StringContent Body(int partitionId, string name, IEnumerable<string> spans) => new(
            $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"{name}\",\"TimeSpans\":[{string.Join(",", spans)}]}}", Encoding.UTF8, "application/json");

        [Fact]
        public async Task AWeekdayOfficeHoursTimeZoneIsSavedWithItsSpans()
        {
            await using var web = new SignedInWebServer();
            var partitionId = await AddPartition(web);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            // Days follow DayOfWeek numbering, 0 for Sunday to 6 for Saturday, which is why days 1
            // to 5 read back as Monday to Friday; each weekday is 0-479 off, 480-1019 on and
            // 1020-1439 off.
            var spans = Enumerable.Range(0, 7).SelectMany(day => day is 0 or 6
                ? new[] { Span(day, 0, 1439, 0) }
                : new[] { Span(day, 0, 479, 0), Span(day, 480, 1019, 1), Span(day, 1020, 1439, 0) });

            var added = await client.PostAsync("/api/OutputTimeZones", Body(partitionId, "Office hours", spans));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!;
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var zone = await db.OutputTimeZones.Include(a => a.TimeSpans).SingleAsync(a => a.Id == id);
            Assert.Equal(partitionId, zone.PartitionId);
            var on = zone.TimeSpans.Where(a => a.TimeSpanState == OutputTimeZoneMode.On).OrderBy(a => a.DayOfWeek).ToList();
            // Ordering by DayOfWeek lets the On spans be compared in sequence, one per weekday.
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }, on.Select(a => a.DayOfWeek));
            Assert.All(on, a => Assert.Equal((new TimeSpan(8, 0, 0), new TimeSpan(16, 59, 0)), (a.StartTime.TimeOfDay, a.StopTime.TimeOfDay)));
            // The zone may keep its own name, here with only its letter case changed.
            var renamed = await client.PutAsync($"/api/OutputTimeZones/{id}", new StringContent(
                "{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"OFFICE HOURS\"}]}", Encoding.UTF8, "application/json"));
            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            // Every day must be defined: a week of Monday alone is refused, as a new zone and as new spans.
            var monday = Span(1, 0, 1439, 1);
            // The lone Monday span covers the whole day, 0 to 1439, so the refusal can only come
            // from the six undefined days.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/OutputTimeZones", Body(partitionId, "Mondays", new[] { monday }))).StatusCode);
            // The span replacement repeats the zone id in its body as well as in the path.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync($"/api/OutputTimeZones/{id}/TimeSpans", new StringContent(
                $"{{\"Id\":{id},\"TimeSpans\":[{monday}]}}", Encoding.UTF8, "application/json"))).StatusCode);
        }

        [Fact]
        public async Task ASpanThatEndsBeforeItStartsIsRefusedWithItsMessage()
        {
            await using var web = new SignedInWebServer();
            var partitionId = await AddPartition(web);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // Day 1's middle span runs from 480 to 300, stopping before it starts, while its
            // neighbours keep the off-on-off shape.
            var refused = await client.PostAsync("/api/OutputTimeZones", Body(partitionId, "Backwards",
                new[] { Span(1, 0, 479, 0), Span(1, 480, 300, 1), Span(1, 301, 1439, 0) }));

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Start time in time span not valid.", await refused.Content.ReadAsStringAsync());
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // No output time zone exists afterwards, so the refused post wrote nothing.
            Assert.False(await db.OutputTimeZones.AnyAsync());
        }
    }
}
