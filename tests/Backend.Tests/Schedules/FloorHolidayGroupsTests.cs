/*
 * Seeds a customer passed through SignedInWebServer.InTrial, a partition and the signed-in
 * administrator. It then takes a floor holiday group through /api/FloorHolidayGroups: the group is
 * added, saved under its own name, found in its partition's list and deleted. After the delete, a
 * fresh database scope finds the row with DeletedOn set, so deletion marks the row rather than
 * removing it.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's floor holiday groups (/api/FloorHolidayGroups): added, listed with their member
    /// count, and deleted.
    /// </summary>
    public class FloorHolidayGroupsTests
    {
        [Fact]
        public async Task AFloorHolidayGroupIsAddedListedAndDeleted()
        {
            await using var web = new SignedInWebServer();
            int partitionId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Customer, partition and administrator are joined by navigation properties and
                // inserted by the one save below.
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                db.Partitions.Add(partition);
                // The signed-in administrator (id 1), whom the activity log names.
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                await db.SaveChangesAsync();
                // The partition's Id is known only once the partition is saved, and the POST below
                // needs it for PartitionIds.
                partitionId = partition.Id;
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var added = await client.PostAsync("/api/FloorHolidayGroups", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Upper floors\"}}", Encoding.UTF8, "application/json"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // The new group's id is the first entry of the answer's ids array, and the PUT, the
            // delete and the final check all use it.
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!;
            // Saving the group with its own name is no clash with itself.
            var renamed = await client.PutAsync($"/api/FloorHolidayGroups/{id}", new StringContent(
                "{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Upper floors\"}]}", Encoding.UTF8, "application/json"));
            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            // The list is asked for the single partition the group was posted into.
            var listed = await client.GetAsync($"/api/FloorHolidayGroups?partitionId={partitionId}");
            var list = await listed.Content.ReadAsStringAsync();
            Assert.True(listed.StatusCode == HttpStatusCode.OK, list);
            Assert.Contains("Upper floors", list);

            var deleted = await client.DeleteAsync($"/api/FloorHolidayGroups/{id}");

            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                Assert.NotNull((await db.HolidayFloorGroups.SingleAsync(a => a.Id == id)).DeletedOn);
        }
    }
}
