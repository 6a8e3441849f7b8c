/*
 * Walks one user holiday group through a partition's pool. The seed adds a single group row with
 * DeletedOn set, which the add treats as a free slot. Posting a name reuses that row, so the
 * returned id equals the seeded one and DeletedOn is cleared. A second post finds no free row and
 * is refused, and deleting sets DeletedOn again instead of removing the row.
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
    /// The web server's user holiday groups (/api/UserHolidayGroups): a partition holds a fixed pool
    /// of them (the panels' numbered groups); adding takes a free one of the pool, deleting frees it.
    /// </summary>
    public class UserHolidayGroupsTests
    {
        [Fact]
        public async Task AUserHolidayGroupIsTakenFromThePoolAndFreedAgain()
        {
            await using var web = new SignedInWebServer();
            int partitionId, poolId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                // The signed-in administrator (id 1), whom the activity log names.
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                // DeletedOn marks this row as free, and it is the pool's only slot, which the
                // refused second post depends on.
                var free = new HolidayUserGroup(1, "Holiday group 1") { Partition = partition, DeletedOn = DateTime.UtcNow };
                db.Add(free);
                await db.SaveChangesAsync();
                (partitionId, poolId) = (partition.Id, free.Id);
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var added = await client.PostAsync("/api/UserHolidayGroups", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Staff\"}}", Encoding.UTF8, "application/json"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // The new group's id is the seeded row's id, which shows the add reused the slot
            // instead of inserting a row.
            Assert.Equal(poolId, (int)JObject.Parse(await added.Content.ReadAsStringAsync())["ids"]![0]!);
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var group = await db.HolidayUserGroups.SingleAsync(a => a.Id == poolId);
                // The name was replaced and DeletedOn cleared on that same row.
                Assert.Equal(("Staff", (DateTime?)null), (group.Name, group.DeletedOn));
            }
            var full = await client.PostAsync("/api/UserHolidayGroups", new StringContent(
                $"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Visitors\"}}", Encoding.UTF8, "application/json"));
            // The only slot is taken, so a second name has nowhere to go.
            Assert.Equal(HttpStatusCode.BadRequest, full.StatusCode);

            var deleted = await client.DeleteAsync($"/api/UserHolidayGroups/{poolId}");

            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            // SingleAsync still finds the row by its id after the delete, so deleting keeps the
            // row and only stamps DeletedOn.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                Assert.NotNull((await db.HolidayUserGroups.SingleAsync(a => a.Id == poolId)).DeletedOn);
        }
    }
}
