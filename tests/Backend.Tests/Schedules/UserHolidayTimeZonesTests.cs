using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's user holiday time zones (/api/UserHolidayTimeZones): access on a holiday only
    /// 10:00-15:00, as spans that cover the day; spans that leave a gap are refused.
    /// </summary>
    public class UserHolidayTimeZonesTests
    {
        private static string Span(int start, int stop, int mode) => $"{{\"StartTime\":{start},\"StopTime\":{stop},\"Mode\":{mode}}}";

        [Fact]
        public async Task AHolidayOfTenToThreeIsAddedAndFoundAndAGapRefused()
        {
            await using var web = new SignedInWebServer();
            var partitionId = await Schedule.AddPartition(web);
            // User holiday time zones are a fixed pool per partition (the panels' slots): a free slot is a deleted row.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                db.Add(new HolidayUserGroupTimeZone("Holiday time zone 1") { PartitionId = partitionId, DeletedOn = DateTime.UtcNow });
                await db.SaveChangesAsync();
            }
            using var client = Schedule.Client(web);
            Task<HttpResponseMessage> Add(string name, params string[] spans) => client.PostAsync("/api/UserHolidayTimeZones",
                Schedule.Json($"{{\"PartitionIds\":[{partitionId}],\"Name\":\"{name}\",\"TimeSpans\":[{string.Join(",", spans)}]}}"));

            var added = await Add("Holiday staff", Span(0, 599, 0), Span(600, 899, 1), Span(900, 1439, 0));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!;
            var found = JObject.Parse(await client.GetStringAsync($"/api/UserHolidayTimeZones/{id}"))["result"]!;
            Assert.Equal("Holiday staff", (string)found["name"]!);
            var allowed = Assert.Single(found["timeSpans"]!, a => (int)a["timeSpanStateVal"]! == 1);
            Assert.Equal((600, 899), ((int)allowed["startMinFromMidnight"]!, (int)allowed["stopMinFromMidnight"]!));
            var gap = await Add("Gap", Span(0, 599, 0), Span(700, 1439, 1));
            Assert.Equal(HttpStatusCode.BadRequest, gap.StatusCode);
            Assert.Contains("Holiday start time in time span of type holiday not valid.", await gap.Content.ReadAsStringAsync());
        }
    }
}
