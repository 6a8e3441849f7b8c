/*
 * Exercises the configuration export and import end to end across two separate signed-in web
 * servers. The first test builds a tenant on the source server and exports it as a .prData
 * archive. It then runs the first-run setup on the target, and summarizes and imports the archive
 * there. It ends by comparing the doors, time zones and users read straight from both databases.
 * The second test uploads a small zip whose data.yaml expands to 260,000,000 bytes and expects
 * Summarize to reject it. Db opens the single-tenant context under Guid.Empty for direct reads and
 * writes next to the API calls.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.DataMigrator
{
    /// <summary>
    /// The web server's configuration export and import (/api/DataMigrator): a tenant's configuration exported as a
    /// .prData file, summarized and imported into the fresh database of another web server.
    /// </summary>
    [Collection("Status metadata")]
    public class DataMigratorTests
    {
        /// <summary>
        /// The located context belongs to the caller, so every use below disposes it; the
        /// null-forgiving operator asserts that the Guid.Empty tenant always resolves.
        /// </summary>
        private static async Task<MainDatabaseContext> Db(SignedInWebServer web) =>
            (await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

        /// <summary>A tenant with a site, a two-door panel, a user time zone and a user.</summary>
        private static async Task<int> Tenant(SignedInWebServer web)
        {
            var (partitionId, siteId) = await AddSite(web);
            using var client = Client(web);
            var panel = await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000040"));
            Assert.True(panel.StatusCode == HttpStatusCode.OK, await panel.Content.ReadAsStringAsync());
            int levelId;
            // The block saves and disposes the context before the user is posted, so the API sees
            // the renamed doors, the time zone and the saved security level.
            using (var db = await Db(web))
            {
                // Ordering by IndexOnPanel makes the naming deterministic: the door at index 0
                // becomes "Front door" and the one at index 1 "Back door". The indexing throws if
                // the posted panel produced fewer than two doors.
                var doors = await db.AllDoors.OrderBy(a => a.IndexOnPanel).ToListAsync();
                (doors[0].Name, doors[1].Name) = ("Front door", "Back door");
                var partition = await db.Partitions.SingleAsync(a => a.Id == partitionId);
                // SingleAsync throws unless exactly one customer exists, so this also checks that
                // AddSite left the database with one customer.
                var level = new SecurityLevel { Name = "Normal", Customer = await db.Customers.SingleAsync() };
                db.AddRange(new UserTimeZone("Staff hours") { Partition = partition }, level);
                await db.SaveChangesAsync();
                // The level's Id is only assigned by SaveChangesAsync, and the user JSON below
                // needs it as SecurityLevelId.
                levelId = level.Id;
            }
            var user = await client.PostAsync("/api/Users", Json(
                $"{{\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"SecurityLevelId\":{levelId},\"Partitions\":[{partitionId}],\"Cards\":[]}}"));
            Assert.True(user.StatusCode == HttpStatusCode.OK, await user.Content.ReadAsStringAsync());
            // The partition id drives both the export query and the key of the partitionMapping on
            // import.
            return partitionId;
        }

        /// <summary>
        /// Extra fields go in as plain string parts, and the archive goes under the "File" part as
        /// application/zip named export.prData, so Summarize and Import both take the same form
        /// shape.
        /// </summary>
        private static MultipartFormDataContent Upload(byte[] file, params (string Name, string Value)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value) in fields)
                form.Add(new StringContent(value), name);
            var content = new ByteArrayContent(file);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            form.Add(content, "File", "export.prData");
            return form;
        }

        /// <summary>
        /// Doors and time zones are filtered to undeleted rows of the named partition and sorted by
        /// name, so the source and target arrays compare equal regardless of ids. Users are read
        /// without any partition or deletion filter.
        /// </summary>
        private static async Task<(string[] Doors, string[] TimeZones, string[] Users)> Lists(SignedInWebServer web, string partition)
        {
            using var db = await Db(web);
            return (await db.AllDoors.Where(a => a.DeletedOn == null && a.ParentPanel.Partition.Name == partition).Select(a => a.Name).OrderBy(a => a).ToArrayAsync(),
                await db.UserTimeZones.Where(a => a.DeletedOn == null && a.Partition.Name == partition).Select(a => a.Name).OrderBy(a => a).ToArrayAsync(),
                await db.Users.Select(a => a.FirstName + " " + a.LastName).ToArrayAsync());
        }

        [Fact]
        public async Task AnExportedTenantIsImportedIntoAFreshTenantWithItsDoorsTimeZonesAndUsers()
        {
            await using var source = new SignedInWebServer();
            var partitionId = await Tenant(source);
            using var client = Client(source);

            var export = await client.GetAsync($"/api/DataMigrator/Export?Options=0&partitionIds={partitionId}");
            Assert.True(export.StatusCode == HttpStatusCode.OK, await export.Content.ReadAsStringAsync());
            // The Content-Disposition file name can arrive quoted, so the quotes are trimmed
            // before the extension is checked.
            Assert.EndsWith(".prData", export.Content.Headers.ContentDisposition!.FileName!.Trim('"'));
            var file = await export.Content.ReadAsByteArrayAsync();

            await using var target = new SignedInWebServer();
            using var targetClient = Client(target);
            // A fresh install's first run: the customer with its crisis levels, which imported users are matched to by level.
            await Backend.Tests.Auth.SignInWebTests.FirstRun(targetClient);
            var summary = await targetClient.PostAsync("/api/DataMigrator/Summarize", Upload(file));
            Assert.True(summary.StatusCode == HttpStatusCode.OK, await summary.Content.ReadAsStringAsync());
            Assert.Equal("Partition", (string)JObject.Parse(await summary.Content.ReadAsStringAsync())["partitions"]![0]!["name"]!);

            // partitionMapping keys source partition ids to new names, for example
            // {"7":"Imported"} when the tenant's partition id is 7. Lists(target, "Imported")
            // relies on that name.
            var import = await targetClient.PostAsync("/api/DataMigrator/Import", Upload(file, ("Options", "0"), ("partitionMapping", $"{{\"{partitionId}\":\"Imported\"}}")));
            var body = await import.Content.ReadAsStringAsync();
            Assert.True(import.StatusCode == HttpStatusCode.OK, body);
            // A 200 status alone is not enough; the body's success flag must also be true.
            Assert.True((bool)JObject.Parse(body)["success"]!, body);

            var (doors, timeZones, users) = await Lists(source, "Partition");
            var imported = await Lists(target, "Imported");
            Assert.Equal(doors, imported.Doors);
            Assert.Equal(timeZones, imported.TimeZones);
            Assert.Equal(users, imported.Users);
            // This pins the renames made in Tenant: after sorting, the back door comes before the
            // front door.
            Assert.Equal(new[] { "Back door", "Front door" }, doors);
        }

        /// <summary>A small archive whose data.yaml unpacks to more than the 250 MB that is read of it is refused as too large.</summary>
        [Fact]
        public async Task AnArchiveThatUnpacksPastTheLimitIsRefusedAsTooLarge()
        {
            await using var web = new SignedInWebServer();
            using var client = Client(web);
            await Backend.Tests.Auth.SignInWebTests.FirstRun(client);
            // leaveOpen is true so the MemoryStream survives the archive's disposal, which must
            // happen first so the central directory is written before ToArray.
            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var entry = archive.CreateEntry("data.yaml").Open())
            {
                // Each line is 999 spaces plus a newline, 1000 bytes, and 1000 lines give
                // 1,000,000 bytes per write. 260 writes make 260,000,000 bytes, which deflate to a
                // tiny archive because they repeat.
                var blankLines = System.Text.Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat(new string(' ', 999) + "\n", 1000)));
                for (var i = 0; i < 260; i++)
                    entry.Write(blankLines);
            }
            var summary = await client.PostAsync("/api/DataMigrator/Summarize", Upload(zip.ToArray()));
            Assert.Equal(HttpStatusCode.BadRequest, summary.StatusCode);
            Assert.Contains("File Size exceeded", await summary.Content.ReadAsStringAsync());
        }
    }
}
