/*
 * Checks the holiday template endpoints end to end against a signed-in web server. A partition, a
 * door holiday group and a holiday time zone are seeded straight into the tenant database, and
 * templates are then posted and put as JSON. Each template maps partition id to group id to time
 * zone id under "Door", and the test reads that map back out of the stored template string. A
 * partition id 100 above the real one stands for an unknown partition and is refused on both POST
 * and PUT.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's holiday templates (/api/Holidays/Templates): the holiday time zone each door
    /// holiday group of a partition takes, kept for the next holidays; a template naming a partition
    /// that does not exist is refused, when added and when replaced.
    /// </summary>
    public class HolidayTemplatesTests
    {
        [Fact]
        public async Task ATemplateOfADoorGroupIsKeptAndOneOfAnUnknownPartitionRefused()
        {
            await using var web = new SignedInWebServer();
            var partitionId = await Schedule.AddPartition(web);
            int groupId, timeZoneId;
            // Seeds through the database rather than the API so the group and time zone ids exist
            // before a template names them; the ids are copied out because the context is disposed
            // when the block ends.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var partition = await db.Partitions.SingleAsync();
                var group = new HolidayDoorGroup("Front doors") { Partition = partition };
                var timeZone = new HolidayDoorGroupTimeZone("Closed", null) { Partition = partition };
                db.AddRange(group, timeZone);
                await db.SaveChangesAsync();
                (groupId, timeZoneId) = (group.Id, timeZone.Id);
            }
            using var client = Schedule.Client(web);
            // Doubled braces give literal JSON braces: for partition 1, group 2 and time zone 3
            // the Door part reads {"1":{"2":3}}, while the Floor, User and Device maps stay empty.
            string Template(int partition) =>
                $"{{\"Name\":\"Doors closed\",\"Door\":{{\"{partition}\":{{\"{groupId}\":{timeZoneId}}}}},\"Floor\":{{}},\"User\":{{}},\"Device\":{{}}}}";

            var added = await client.PostAsync("/api/Holidays/Templates", Schedule.Json(Template(partitionId)));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var kept = Assert.Single(JObject.Parse(await client.GetStringAsync("/api/Holidays/Templates"))["results"]!);
            Assert.Equal("Doors closed", (string)kept["name"]!);
            // The template comes back as a JSON string, so it is parsed a second time before
            // walking Door by partition id and then group id, both used as string keys.
            Assert.Equal(timeZoneId, (int)JObject.Parse((string)kept["template"]!)["Door"]![partitionId.ToString()]![groupId.ToString()]!);
            var unknown = await client.PostAsync("/api/Holidays/Templates", Schedule.Json(Template(partitionId + 100)));
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Contains("Partition ID required.", await unknown.Content.ReadAsStringAsync());
            // The id is read from the first POST's answer, and both PUTs below target it.
            var templateId = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            var moved = await client.PutAsync($"/api/Holidays/Templates/{templateId}", Schedule.Json(Template(partitionId + 100)));
            Assert.Equal(HttpStatusCode.BadRequest, moved.StatusCode);
            Assert.Contains("Partition ID required.", await moved.Content.ReadAsStringAsync());
            var replaced = await client.PutAsync($"/api/Holidays/Templates/{templateId}", Schedule.Json(Template(partitionId)));
            Assert.True(replaced.StatusCode == HttpStatusCode.OK, await replaced.Content.ReadAsStringAsync());
            // One row after a refused PUT and an accepted PUT shows that replacing updates the
            // template in place and adds none.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                Assert.Equal(1, await db.HolidayTemplates.CountAsync());
        }
    }
}
