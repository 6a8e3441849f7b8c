/*
 * Seeds a customer, partition, administrator and two security levels, stored out of level order.
 * The crisis levels endpoint then lists them and the security levels endpoint renames one. Both
 * requests are made before any assertion. Checks of the rename read a new database context, so
 * they see what the server committed, including the activity log row the update writes.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's crisis levels (/api/CrisisLevels): the customer's levels listed in level
    /// order, one renamed and the change logged.
    /// </summary>
    [Collection("Status metadata")]
    public class CrisisLevelsTests
    {
        [Fact]
        public async Task TheCustomersCrisisLevelsAreListedInLevelOrderAndOneIsRenamedAndLogged()
        {
            // The level endpoints are called as the signed-in administrator through this server's
            // cookie.
            await using var web = new SignedInWebServer();
            int lockdownId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                db!.Partitions.Add(new Partition("Partition") { Customer = customer });
                // The signed-in administrator (id 1), whom the change's activity log names.
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                // Level 2 is added before level 1, so a list in insertion order would read
                // Lockdown, Card only. The expected Card only, Lockdown therefore shows the list
                // is sorted by level.
                var lockdown = new SecurityLevel(2, "Lockdown", "", DoorTimeZoneMode.Lockdown) { Customer = customer };
                db.SecurityLevels.AddRange(lockdown, new SecurityLevel(1, "Card only", "", DoorTimeZoneMode.Card) { Customer = customer });
                await db.SaveChangesAsync();
                // The id exists only after the save. The rename URL and both checks below use it.
                lockdownId = lockdown.Id;
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var listed = await client.GetAsync("/api/CrisisLevels");
            // The PUT body is a list of property name and value pairs, and only Name changes.
            var renamed = await client.PutAsync($"/api/SecurityLevels/CrisisLevels/{lockdownId}",
                new StringContent("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Full lockdown\"}]}", Encoding.UTF8, "application/json"));

            Assert.True(listed.StatusCode == HttpStatusCode.OK, await listed.Content.ReadAsStringAsync());
            // Reads the name of each entry in the response's results array, in the order the
            // server returned them.
            Assert.Equal(new[] { "Card only", "Lockdown" }, JObject.Parse(await listed.Content.ReadAsStringAsync())["results"]!.Select(a => (string)a["name"]!));
            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            // A new context, so the checks read committed rows rather than anything cached by the
            // seeding context.
            using var after = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            Assert.Equal("Full lockdown", (await after!.SecurityLevels.SingleAsync(a => a.Id == lockdownId)).Name);
            // An Updated activity row must exist for the renamed level's id.
            Assert.Contains(await after.AdministrativeActivity.Where(a => a.TargetId == lockdownId).ToListAsync(), a => a.ActivityType == ActivityType.Updated);
        }
    }
}
