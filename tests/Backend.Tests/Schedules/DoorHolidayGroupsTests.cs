/*
 * Seeds a customer passed through SignedInWebServer.InTrial, a partition and the signed-in
 * administrator. It then adds a door holiday group through /api/DoorHolidayGroups, finds it in its
 * partition's list, saves it under its own name and deletes it. A fresh database scope at the end
 * shows that the deleted group's row is kept with DeletedOn set.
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
    /// The web server's door holiday groups (/api/DoorHolidayGroups): added, listed with their member
    /// count, and deleted.
    /// </summary>
    public class DoorHolidayGroupsTests
    {
        [Fact]
        public async Task ADoorHolidayGroupIsAddedListedAndDeleted()
        {
            await using var web = new SignedInWebServer();
            int partitionId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Customer and partition are linked through navigation properties, so the one
                // SaveChangesAsync below inserts all three rows together.
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                db.Partitions.Add(partition);
                // The signed-in administrator (id 1), whom the activity log names.
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                await db.SaveChangesAsync();
                // The partition's Id exists only after the save, so it is read here, still inside
                // the using block.
                partitionId = partition.Id;
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var added = await client.PostAsync("/api/DoorHolidayGroups", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Front doors\"}}", Encoding.UTF8, "application/json"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!;
            // The list is asked for one partition, the one the group was posted into.
            var listed = await client.GetAsync($"/api/DoorHolidayGroups?partitionId={partitionId}");
            var list = await listed.Content.ReadAsStringAsync();
            Assert.True(listed.StatusCode == HttpStatusCode.OK, list);
            Assert.Contains("Front doors", list);
            // A PUT that sets the group's current name again must pass the update's name check.
            var kept = await client.PutAsync($"/api/DoorHolidayGroups/{id}", new StringContent(
                "{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Front doors\"}]}", Encoding.UTF8, "application/json"));
            Assert.True(kept.StatusCode == HttpStatusCode.OK, await kept.Content.ReadAsStringAsync());

            var deleted = await client.DeleteAsync($"/api/DoorHolidayGroups/{id}");

            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            // SingleAsync by Id still finds the group after the delete, and its DeletedOn must be
            // filled, so deletion marks the row instead of removing it.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                Assert.NotNull((await db.HolidayDoorGroups.SingleAsync(a => a.Id == id)).DeletedOn);
        }
    }
}
