/*
 * Drives the partitions API of a signed-in web server and then checks the tenant database
 * directly. Seed writes one customer with a partition named Main and an administrator into the
 * database located for Guid.Empty. Add posts a JSON body with a name and an empty description. The
 * first test adds a partition and attaches a site and a user to it through EF. It then lists,
 * deletes and lists again, checking soft deletion through DeletedOn and an administrative activity
 * entry. The second test seeds a customer with a replaced DKey, expects a new partition to be
 * refused, and expects listing to still answer OK.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's partitions (/api/Partitions): one added within the trial licence, listed, and
    /// deleted with what belongs to it; an expired licence refuses a new one.
    /// </summary>
    [Collection("Status metadata")]
    public class PartitionsTests
    {
        /// <summary>A customer in the first run's trial (or with the given DKey), its partition and the signed-in administrator (id 1).</summary>
        private static async Task Seed(SignedInWebServer web, byte[]? dKey = null)
        {
            // Guid.Empty is the tenant whose database these tests read back after each API call,
            // located through the same service the web server registers.
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer("Customer", "", null, null, null) { ServerAddress = "127.0.0.1", ServerPort = 11000 });
            // The given dKey overwrites the one InTrial set on the customer; with null the
            // customer keeps its own, which is the case where adding a partition succeeds.
            customer.DKey = dKey ?? customer.DKey;
            db!.Partitions.Add(new Partition("Main") { Customer = customer });
            db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
            // A single SaveChangesAsync writes customer, partition and administrator together
            // before any request is made.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// The body is built by hand from the name and an empty Description and sent as UTF-8 JSON;
        /// the response is returned unchecked so each caller asserts its own status.
        /// </summary>
        private static Task<HttpResponseMessage> Add(HttpClient client, string name) =>
            client.PostAsync("/api/Partitions", new StringContent($"{{\"Name\":\"{name}\",\"Description\":\"\"}}", Encoding.UTF8, "application/json"));

        [Fact]
        public async Task APartitionIsAddedListedAndDeletedWithItsSitesAndItsOnlyUsers()
        {
            await using var web = new SignedInWebServer();
            await Seed(web);
            using var client = web.Factory.CreateClient();
            // The cookie header goes on every request of this client, so each call runs as the
            // signed-in user.
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var added = await Add(client, "East wing");
            // Passing the body as the assertion message shows the server's error text whenever the
            // status is not OK.
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // The lowercase id field of the response is the new partition's key, used for the
            // database lookups and the delete route below.
            var id = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            int siteId, userId;
            // The site and user are written through EF in a scope of their own, so this context is
            // disposed before the API acts on the same rows.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // Customer is included so the site, the user and the security level belong to the
                // same customer as the new partition.
                var partition = await db!.Partitions.Include(a => a.Customer).SingleAsync(a => a.Id == id);
                var site = new Site("East site", null, "UTC") { Customer = partition.Customer, Partition = partition };
                var user = new User { FirstName = "Only", LastName = "East", Customer = partition.Customer, SecurityLevel = new SecurityLevel { Name = "Normal", Customer = partition.Customer } };
                // The user is linked to this partition alone, which is the case in which deleting
                // the partition is expected to delete the user as well.
                user.Partitions.Add(new UserPartitions { User = user, Partition = partition });
                db.AddRange(site, user);
                await db.SaveChangesAsync();
                (siteId, userId) = (site.Id, user.Id);
            }

            var listed = await client.GetAsync("/api/Partitions");
            Assert.True(listed.StatusCode == HttpStatusCode.OK, await listed.Content.ReadAsStringAsync());
            // Assert.Equal compares the sequence in order, so East wing must come before Main in
            // the API's results.
            Assert.Equal(new[] { "East wing", "Main" }, JObject.Parse(await listed.Content.ReadAsStringAsync())["results"]!.Select(a => (string)a["name"]!));

            var deleted = await client.DeleteAsync($"/api/Partitions/{id}");
            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            // A fresh context is located after the delete so the reads see what the server
            // committed, not entities tracked earlier.
            using var after = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // Deletion is soft: each row is still found by its id and only DeletedOn is set, for
            // the partition, its site and its user alike.
            Assert.NotNull((await after!.Partitions.SingleAsync(a => a.Id == id)).DeletedOn);
            Assert.NotNull((await after.Sites.SingleAsync(a => a.Id == siteId)).DeletedOn);
            Assert.NotNull((await after.Users.SingleAsync(a => a.Id == userId)).DeletedOn);
            // Contains lets other activity rows exist for the same target id, as long as one of
            // them records the deletion.
            Assert.Contains(await after.AdministrativeActivity.Where(a => a.TargetId == id).ToListAsync(), a => a.ActivityType == ActivityType.Deleted);
            var relisted = await client.GetAsync("/api/Partitions");
            // After the delete only Main is listed, so soft-deleted partitions are left out of the
            // list.
            Assert.Equal(new[] { "Main" }, JObject.Parse(await relisted.Content.ReadAsStringAsync())["results"]!.Select(a => (string)a["name"]!));
        }

        [Fact]
        public async Task AnExpiredLicenceRefusesANewPartition()
        {
            await using var web = new SignedInWebServer();
            // An install date whose DKey does not match leaves the licence expired, with no partitions.
            await Seed(web, new byte[20]);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // The same request as in the first test, so the licence is the only thing that differs
            // between the two outcomes.
            var refused = await Add(client, "East wing");

            // The licence request filter refuses the change before the controller's count check; reads still run.
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The refusal is identified by the serialized exception type followed by its Expired
            // message in the response body.
            Assert.Contains("\"ProductNotLicensedException\",\"Message\":\"Expired\"", await refused.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/Partitions")).StatusCode);
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // The database still holds only the seeded Main partition, so the refused request
            // wrote nothing.
            Assert.Equal(new[] { "Main" }, await db!.Partitions.Select(a => a.Name).ToListAsync());
        }
    }
}
