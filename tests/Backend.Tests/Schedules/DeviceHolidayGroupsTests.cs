/*
 * Adds a partition and a signed-in client through the Schedule helpers, then takes two device
 * holiday groups through their endpoint. The groups are added, listed, renamed under the name
 * check, one is emptied into the other, and the other is deleted. The steps run in that order
 * because each uses the names and ids the earlier ones left. The last check reads the database,
 * where exactly one group is still without a DeletedOn and carries the new name.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's device holiday groups (/api/DeviceHolidayGroups), the holiday groups of panel
    /// inputs and outputs: added, listed, renamed (a name another group has is refused by the update's
    /// name check) and deleted.
    /// </summary>
    public class DeviceHolidayGroupsTests
    {
        [Fact]
        public async Task AGroupIsAddedListedRefusedATakenNameAndDeleted()
        {
            await using var web = new SignedInWebServer();
            var partitionId = await Schedule.AddPartition(web);
            using var client = Schedule.Client(web);
            // Posts one group in the partition and returns the first id of the answer's ids array.
            // The response body is the assert message, so a refusal shows the server's own text.
            async Task<int> Add(string name)
            {
                var added = await client.PostAsync("/api/DeviceHolidayGroups", Schedule.Json($"{{\"PartitionIds\":[{partitionId}],\"Name\":\"{name}\"}}"));
                Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
                return (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!;
            }
            var outputs = await Add("Outputs");
            var inputs = await Add("Inputs");

            var listed = JObject.Parse(await client.GetStringAsync("/api/DeviceHolidayGroups"))["results"]!;
            // Outputs was added first yet is listed second, so this list comes ordered by name.
            Assert.Equal(new[] { "Inputs", "Outputs" }, listed.Select(a => (string)a["name"]!));
            var taken = await client.PutAsync($"/api/DeviceHolidayGroups/{inputs}", Schedule.Json("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Outputs\"}]}"));
            Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);
            Assert.Contains("The chosen name is already in use.", await taken.Content.ReadAsStringAsync());
            var renamed = await client.PutAsync($"/api/DeviceHolidayGroups/{inputs}", Schedule.Json("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Sensors\"}]}"));
            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            // Saving Sensors again over itself is accepted, so the name check leaves the group's
            // own name out.
            var kept = await client.PutAsync($"/api/DeviceHolidayGroups/{inputs}", Schedule.Json("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Sensors\"}]}"));
            Assert.True(kept.StatusCode == HttpStatusCode.OK, await kept.Content.ReadAsStringAsync());
            // Members taken out of a group may be moved to another device holiday group.
            var emptied = await client.PutAsync($"/api/DeviceHolidayGroups/{inputs}", Schedule.Json($"{{\"DefaultGroupId\":{outputs},\"Properties\":[{{\"Name\":\"Inputs\",\"Value\":\"\"}}]}}"));
            Assert.True(emptied.StatusCode == HttpStatusCode.OK, await emptied.Content.ReadAsStringAsync());
            var deleted = await client.DeleteAsync($"/api/DeviceHolidayGroups/{outputs}");
            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // SingleAsync fails on zero or several matches, so after the delete Outputs must no
            // longer count as an undeleted group, and Sensors must be the one left.
            Assert.Equal("Sensors", (await db.HolidayDeviceGroups.SingleAsync(a => a.DeletedOn == null)).Name);
        }
    }
}
