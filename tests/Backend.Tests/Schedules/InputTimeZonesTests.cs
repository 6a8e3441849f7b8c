/*
 * Posts a weekday input time zone, then reads it back through both the API and the tenant
 * database. Spans are minute offsets from midnight, three per day for days 1 to 5, so the request
 * carries 15 spans and the GET must return the same count. The database check confirms that the
 * zone belongs to the partition and that exactly the five allowed spans map to 08:00-16:59.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's input time zones (/api/InputTimeZones): an input reported Monday to Friday
    /// 08:00-17:00, kept as InputTimeZone rows with their InputTimeSpan rows.
    /// </summary>
    public class InputTimeZonesTests
    {
        [Fact]
        public async Task AWeekdayInputTimeZoneIsSavedWithItsSpansAndFound()
        {
            await using var web = new SignedInWebServer();
            var partitionId = await Schedule.AddPartition(web);
            using var client = Schedule.Client(web);
            // Each day's spans cover it from minute 0 to 1439.
            string Span(int day, int start, int stop, InputTimeZoneMode mode) => $"{{\"DayOfWeek\":{day},\"StartTime\":{start},\"StopTime\":{stop},\"Mode\":{(int)mode}}}";
            // For each day 1 to 5, 0-479 is 00:00-07:59, 480-1019 is 08:00-16:59 and 1020-1439 is
            // 17:00-23:59, so the three spans meet with no gap.
            var spans = Enumerable.Range(1, 5).SelectMany(day => new[] { Span(day, 0, 479, InputTimeZoneMode.NotAllowed),
                Span(day, 480, 1019, InputTimeZoneMode.Allowed), Span(day, 1020, 1439, InputTimeZoneMode.NotAllowed) });

            var added = await client.PostAsync("/api/InputTimeZones", Schedule.Json(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Office hours\",\"TimeSpans\":[{string.Join(",", spans)}]}}"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // The add answers an ids array; with a single partition posted, its first entry is
            // read as the zone's id.
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!;
            var found = JObject.Parse(await client.GetStringAsync($"/api/InputTimeZones/{id}"))["result"]!;
            Assert.Equal(15, found["timeSpans"]!.Count());
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var zone = await db.InputTimeZones.Include(a => a.TimeSpans).SingleAsync(a => a.Id == id);
            Assert.Equal(partitionId, zone.PartitionId);
            var allowed = zone.TimeSpans.Where(a => a.TimeSpanState == InputTimeZoneMode.Allowed).ToList();
            Assert.Equal(5, allowed.Count);
            // Stop minute 1019 reads back as 16:59, so a stop value is the last minute inside the
            // span, not the first minute after it.
            Assert.All(allowed, a => Assert.Equal((new TimeSpan(8, 0, 0), new TimeSpan(16, 59, 0)), (a.StartTime.TimeOfDay, a.StopTime.TimeOfDay)));
        }
    }
}
