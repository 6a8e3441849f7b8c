/*
 * Checks that a user time zone used by a lockset permission assignment only accepts a new week
 * whose allowed hours form one and the same frame on every working day. Span and Week build the
 * JSON time spans by hand. The test seeds the zone and its assignment in the database before
 * sending two PUTs through a signed-in client.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Kaba
{
    /// <summary>
    /// dormakaba Evo locksets (036 KabaEventServer) as the web server asks them: a user time zone that an
    /// Evo lockset's permission uses must stay one block (one time frame on its days).
    /// </summary>
    public class EvoSaffireTests
    {
        /// <summary>
        /// StartTime and StopTime are inclusive on the 0 to 1439 scale that the whole-day spans
        /// use, and Mode is sent as the enum's number.
        /// </summary>
        private static string Span(int day, int start, int stop, UserTimeZoneMode mode) =>
            $"{{\"DayOfWeek\":{day},\"StartTime\":{start},\"StopTime\":{stop},\"Mode\":{(int)mode}}}";

        /// <summary>
        /// Days 0 and 6 get one NotAllowed span for the whole day, and every other day is split
        /// into NotAllowed, Allowed and NotAllowed around the frame from allowed; (480, 1019) gives
        /// 0-479, 480-1019 and 1020-1439. The frame must keep start above 0 and stop below 1439, or
        /// the outer spans turn into reversed ranges such as 0 to -1.
        /// </summary>
        private static string Week(Func<int, (int Start, int Stop)> allowed) =>
            string.Join(",", Enumerable.Range(0, 7).SelectMany(day =>
            {
                if (day is 0 or 6) return new[] { Span(day, 0, 1439, UserTimeZoneMode.NotAllowed) };
                var (start, stop) = allowed(day);
                return new[] { Span(day, 0, start - 1, UserTimeZoneMode.NotAllowed), Span(day, start, stop, UserTimeZoneMode.Allowed), Span(day, stop + 1, 1439, UserTimeZoneMode.NotAllowed) };
            }));

        [Fact]
        public async Task AUserTimeZoneOfAnEvoLocksetMustStayOneBlock()
        {
            await using var web = new SignedInWebServer();
            int zoneId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                var zone = new UserTimeZone("Staff hours") { Partition = partition, CustomerIdentifier = 2 };
                db.Add(zone);
                // The zone is saved first so that zone.Id exists for the assignment row.
                await db.SaveChangesAsync();
                // This Assign row ties the zone to a lockset, which is what the test expects to
                // bring the one-block rule into play.
                db.EvoSaffireReaderAssignments.Add(new EvoSaffireReaderAssignment { CredentialId = "credential-1", KabaDeviceId = "device-1", UserTimeZoneId = zone.Id, RequestType = EvoSaffirePermissionRequestType.Assign, LastUpdated = DateTime.UtcNow });
                await db.SaveChangesAsync();
                zoneId = zone.Id;
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // Day 2 allows 600-1019 while the others allow 480-1019, so each day still has a
            // single frame but the week holds two different ones.
            var split = await client.PutAsync($"/api/UserTimeZones/{zoneId}/TimeSpans", new StringContent(
                $"{{\"TimeSpans\":[{Week(day => day == 2 ? (600, 1019) : (480, 1019))}]}}", Encoding.UTF8, "application/json"));
            // Every working day allows 480-1019, a single frame for the whole week.
            var block = await client.PutAsync($"/api/UserTimeZones/{zoneId}/TimeSpans", new StringContent(
                $"{{\"TimeSpans\":[{Week(day => (480, 1019))}]}}", Encoding.UTF8, "application/json"));

            var splitText = await split.Content.ReadAsStringAsync();
            // The split week must be refused with a message naming the lockset type, while the
            // single block sent afterwards to the same zone is accepted.
            Assert.True(split.StatusCode == HttpStatusCode.BadRequest && splitText.Contains("Evo Saffire Lockset"), splitText);
            Assert.True(block.StatusCode == HttpStatusCode.OK, await block.Content.ReadAsStringAsync());
        }
    }
}
